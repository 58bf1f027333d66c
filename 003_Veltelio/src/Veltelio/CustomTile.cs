/*
 * Data holder for a user-defined tile: its id, image, name, owning zone and element setups.
 * Elements stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Veltelio
{
    public class CustomTile
    {
        public CustomTile()
        {

        }
        public Guid TileId { get; set; }

        public string Image { get; set; }

        public string Name { get; set; }

        public Guid ZoneId { get; set; }

        public List<TileElementSetup> Elements { get; set; }
    }
}
