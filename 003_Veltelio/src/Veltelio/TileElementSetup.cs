/*
 * Describes one element placed on a tile and converts between the element's numeric type code, the
 * ElementType enum and the type's name. GetElementType turns a stored int into the enum, and
 * GetElementTypeToString turns the enum into text.
 */
using System;

namespace Veltelio
{
    public class TileElementSetup
    {
        public TileElementSetup()
        {

        }

        public Guid CustomId { get; set; }

        public string ElementId { get; set; }

        public ElementType Type { get; set; }

        public string Name { get; set; }

        public string Image { get; set; }

        public int HAlignment { get; set; }

        public int VAlignment { get; set; }

        public int GridPos { get; set; }

        public string Option { get; set; }

        public int[] ShortIds { get; set; }

        /// <summary>
        /// These numbers match the cases in GetElementType, so a change here needs the same change
        /// there.
        /// </summary>
        public enum ElementType
        {
            StaticText = 0,
            MacroAction = 1,
            Relay = 2,
            MemoryText = 3,
            MemoryGroup = 4,
            MemorySlider = 5,
            MemoryStringTable = 6,
            MemoryString = 7,
            Unknown = 8
        }

        /// <summary>
        /// Codes 0 to 7 map to the member with that number, and anything else maps to Unknown. For
        /// example, 5 gives MemorySlider, while 8, -1 or 42 give Unknown.
        /// </summary>
        public static ElementType GetElementType(int intType)
        {
            switch (intType)
            {
                case 0: return ElementType.StaticText;
                case 1: return ElementType.MacroAction;
                case 2: return ElementType.Relay;
                case 3: return ElementType.MemoryText;
                case 4: return ElementType.MemoryGroup;
                case 5: return ElementType.MemorySlider;
                case 6: return ElementType.MemoryStringTable;
                case 7: return ElementType.MemoryString;
                default: return ElementType.Unknown;
            }
        }

        /// <summary>
        /// Returns the member's name, as ToString would for defined members. An undefined value
        /// such as (ElementType)42 yields "Unknown" here, while ToString would give "42".
        /// </summary>
        public static string GetElementTypeToString(ElementType elType)
        {
            switch (elType)
            {
                case ElementType.StaticText: return "StaticText";
                case ElementType.MacroAction: return "MacroAction";
                case ElementType.Relay: return "Relay";
                case ElementType.MemoryText: return "MemoryText";
                case ElementType.MemoryGroup: return "MemoryGroup";
                case ElementType.MemorySlider: return "MemorySlider";
                case ElementType.MemoryStringTable: return "MemoryStringTable";
                case ElementType.MemoryString: return "MemoryString";
                default: return "Unknown";
            }
        }
    }
}
