namespace Veltelio
{
    /// <summary>
    /// Reads the countdown interval from the controller's single raw value, which may arrive boxed
    /// as either a double or an int.
    /// </summary>
    public class AlarmCountdown : ControllerObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmCountdown"/> class.
        /// </summary>
        /// <param name="id">The unique identifier</param>
        /// <param name="name">The Name of this object</param>
        /// <param name="friendlyName">A human-friendly name of the object</param>
        public AlarmCountdown(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public double? Interval
        {
            get
            {
                // Anything other than exactly one value, or a value of another type, yields null
                // rather than a default number.
                if (Values?.Length == 1 && Values[0] is double value)
                {
                    return value;
                }
                else if (Values?.Length == 1 && Values[0] is int)
                {
                    return (int)Values[0];
                }

                return null;
            }
        }

        public Alarm Alarm { get; set; }
    }
}
