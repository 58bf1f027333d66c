using System;

namespace Veltelio
{
    public class LastHourHeating : ControllerObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LastHourHeating"/> class
        /// </summary>
        /// <param name="id">Object ID</param>
        /// <param name="name">Object name</param>
        /// <param name="friendlyName">Object friendly name</param>
        public LastHourHeating(long id, string name = null, string friendlyName = null)
            : base(id, name, friendlyName)
        {
        }

        /// <summary>
        /// NaN unless there is exactly one value and it is boxed as a double. Boxed ints or floats
        /// also give NaN.
        /// </summary>
        public virtual double Value
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double)
                    return (double)Values[0];
                return double.NaN;
            }
        }
    }
}
