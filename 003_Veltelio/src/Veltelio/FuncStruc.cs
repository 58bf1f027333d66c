/*
 * Holds a controller object type with a name and value string as one mutable value.
 */
using System;

namespace Veltelio
{
    public struct FuncStruc
    {
        public FuncStruc(ControllerObjectType type, string name, string value)
        {
            Type = type;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// As this is a struct, setters change only the copy they are called on.
        /// </summary>
        public ControllerObjectType Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
