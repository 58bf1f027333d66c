/*
 * Holds the client-side state of one controller object: its identity, type, enabled flag, state
 * number, value array and data state. Each Set overload overwrites the core fields in one call and
 * then raises Update, so subscribers see the new values together. The third overload changes a
 * single element of Values, chosen by the state argument, rather than replacing the array.
 * SetObjectRepository does nothing here and is a hook that subclasses override to receive a
 * client.
 */
using Veltelio.UnityWebService.Client;
using System;

namespace Veltelio
{
    public class ControllerObject
    {
        public ControllerObject(long id, string name = null, string friendlyName = null)
        {
            Id = id;
            Name = name;
            FriendlyName = friendlyName;
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public string FriendlyName { get; set; }

        public ControllerObjectType Type { get; set; }

        public bool Enabled { get; set; }

        public int State { get; set; }

        public object[] Values { get; set; }

        public virtual ControllerObjectDataState DataState { get; set; }

        public event UpdateEventHandler Update;

        public string Properties { get; set; }

        public int? DisplayOrder { get; set; }

        public string SubType { get; set; }

        /// <summary>
        /// True only when SubType starts with "NotShow_", compared ignoring case, so
        /// "notshow_panel" gives true while a null or empty SubType gives false.
        /// </summary>
        public bool IsNotShow
        {
            get
            {
                if (string.IsNullOrEmpty(SubType))
                {
                    return false;
                }

                if (!SubType.StartsWith("NotShow_", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return true;
            }
        }

        public virtual void Set(
            string name,
            ControllerObjectType type,
            bool enabled,
            int state,
            ControllerObjectDataState dataState)
        {
            Name = name;
            Type = type;
            Enabled = enabled;
            State = state;
            DataState = dataState;

            // Raised only after every field is assigned, so handlers read a consistent object;
            // with no subscribers the null-conditional call skips it.
            Update?.Invoke(this, new UpdateEventArgs());
        }

        public virtual void Set(
            string name,
            ControllerObjectType type,
            bool enabled,
            int state,
            ControllerObjectDataState dataState,
            object[] values)
        {
            Name = name;
            Type = type;
            Enabled = enabled;
            State = state;
            DataState = dataState;
            Values = values;

            Update?.Invoke(this, new UpdateEventArgs());
        }

        public virtual void Set(
            string name,
            ControllerObjectType type,
            bool enabled,
            int state,
            ControllerObjectDataState dataState,
            object value)
        {
            Name = name;
            Type = type;
            Enabled = enabled;
            State = state;
            DataState = dataState;
            // Writes only when state is a valid index into an existing array; a null Values turns
            // the bound into -1, so nothing is written, and with Values of length 3 a state of 3
            // is skipped. Update still fires either way.
            if ((state >= 0) && (state < (Values?.Length ?? -1)))
            {
                Values[state] = value;
            }

            Update?.Invoke(this, new UpdateEventArgs());
        }

        /// <summary>
        /// Empty in the base class; subclasses that own actions override it to pass the client on.
        /// </summary>
        public virtual void SetObjectRepository(IObjects client)
        {
        }
    }
}
