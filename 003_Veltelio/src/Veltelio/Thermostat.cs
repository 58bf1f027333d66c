/*
 * Extends the temperature sensor to a thermostat whose Values hold the target temperature at index
 * 0, the measured temperature at index 1 and an adjustment at index 2, with a separate Knx object
 * read for SetRxTemperature. Missing slots give NaN, except the adjustment, which defaults to 0.
 */
namespace Veltelio
{
    public class Thermostat : TemperatureSensor
    {
        public double MinTemperature { get; set; } = 0;
        public double MaxTemperature { get; set; }

        public LastHourHeating LastHourHeating { get; set; }
        public bool IsKnxType { get; set; } = false;

        public ControllerObject Knx { get;internal set; }

        public override double Temperature
        {
            get
            {
                if (Values?.Length > 1 && Values[1] is double temp)
                    return temp;
                return double.NaN;
            }
        }
        public double TargetTemperature
        {
            get
            {
                if (Values?.Length > 0 && Values[0] is double temp)
                    return temp;
                return double.NaN;
            }
        }

        /// <summary>
        /// Adds the adjustment only when a third double slot exists: target 21.0 with adjustment
        /// -1.5 gives 19.5, and with no third slot the result is 21.0.
        /// </summary>
        public double ActualTargetTemperature
        {
            get
            {
                if (Values?.Length > 0 && Values[0] is double temp)
                {
                    if (Values?.Length > 2 && Values[2] is double adjust)
                        return temp + adjust;
                    else
                        return temp;
                }
                return double.NaN;
            }
        }
        public double SetRxTemperature
        {
            get
            {
                // The Knx value may arrive boxed as a double or an int; an int such as 20 is
                // widened to 20.0, and any other type gives NaN.
                if (Knx?.Values != null && Knx.Values.Length > 0 && Knx.Values[0] is double temp)
                    return temp;
                if (Knx?.Values != null && Knx.Values.Length > 0 && Knx.Values[0] is int tempint)
                    return 1.0 * tempint;

                return double.NaN;
            }
        }

        public double AdjustmentTemperature
        {
            get
            {
                if (Values?.Length==3 && Values[2] is double temp)
                    return temp;

                return 0.0;
            }
        }

        public Thermostat(long id, string name = null, string friendlyName = null) : base(TemperatureSensorType.Inside, id, name, friendlyName)
        {
        }
    }
}
