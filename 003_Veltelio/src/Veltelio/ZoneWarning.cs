/*
 * Holds a zone name, stored under the JSON key Zone, and one numeric reading.
 */
using Newtonsoft.Json;

namespace Veltelio
{
    public class ZoneWarning : ControllerObject
    {

        public ZoneWarning(long id, string name = null, string friendlyName = null, string zoneName = null) :
            base(id, name, friendlyName)
        {
            ZoneName = zoneName;
        }

        [JsonProperty("Zone")]
        public string ZoneName { get; set; }

        /// <summary>
        /// Gives -1 unless Values is exactly one double; a boxed int such as 2 also gives -1.
        /// </summary>
        public double Value => (Values?.Length == 1 && Values[0] is double) ? (double)Values[0] : -1;
    }
}
