/*
 * Models a tree of zones. Each Zone has an id, display data, optional contents and links to its
 * Parent and Children, and GetVisibleChildren filters the children by IsVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veltelio
{
    public class Zone
    {
        /// <summary>
        /// Starts as an empty array so GetVisibleChildren works on a new zone; setting it to null
        /// makes that call throw ArgumentNullException.
        /// </summary>
        public IEnumerable<Zone> Children { get; set; } = new Zone[0];

        /// <summary>
        /// Leaves Name null, so ToString returns null for zones built this way.
        /// </summary>
        public Zone(Guid id)
        {
            Id = id;
            Tag = string.Empty;
            IsVisible = true;
        }

        public Zone(Guid id, string name)
        {
            Id = id;
            Name = name;
            Tag = string.Empty;
            IsVisible = true;
        }

        /// <summary>
        /// Lazy: each child's IsVisible is checked when the result is enumerated, not when this
        /// method is called.
        /// </summary>
        public IEnumerable<Zone> GetVisibleChildren()
        {
            return Children.Where(arg => arg.IsVisible);
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public ZoneType Type { get; set; }

        public ZoneSubType SubType { get; set; }

        public IEnumerable<ControllerObject> ControllerObjects { get; set; }

        /// <summary>
        /// Not kept in step with Children; setting one never updates the other.
        /// </summary>
        public Zone Parent { get; set; }

        public int? DisplaySortOrder { get; set; }

        public string DisplayImage { get; set; }

        public IEnumerable<Camera> Cameras { get; set; }

        public IEnumerable<CustomTile> CustomTiles { get; set; }

        public object Value { get; internal set; }

        public string Tag { get; set; }

        public bool IsVisible { get; set; }

        public bool? HasControlPermission { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
