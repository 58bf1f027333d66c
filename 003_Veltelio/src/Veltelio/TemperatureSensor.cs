/*
 * Exposes a sensor's temperature as the single double in Values and gives NaN when Values is null,
 * has another length or holds a non-double; the constructor sets the sensor type.
 */
namespace Veltelio
{
    public class TemperatureSensor : ControllerObject
    {
        public TemperatureSensorType TemperatureSensorType { get; set; } = TemperatureSensorType.Unknown;

        public virtual double Temperature
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double temp)
                    return temp;
                return double.NaN;
            }
            
        }

        public TemperatureSensor(TemperatureSensorType type, long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
            this.TemperatureSensorType = type;
        }
    }
}
