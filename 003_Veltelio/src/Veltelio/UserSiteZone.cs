/*
 * A named zone of a given type, linked to its parent zone.
 */
using System;

namespace Veltelio
{
    public class UserSiteZone
    {
        public string Name { get; set; }

        public UserSiteZoneType Type { get; set; }

        public UserSiteZone Parent { get; set; }
    }
}
