/*
 * Data holder for a group read with Json.NET, where name, lights and type bind to lowercase JSON
 * keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Veltelio
{
    public class HueGroup
    {
        /// <summary>
        /// Scenes starts as an empty list, while Lights stays null until it is set.
        /// </summary>
        public HueGroup()
        {
            Scenes = new List<HueScene>();
        }

        public string GroupId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("lights")]
        public List<string> Lights { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }

        public List<HueScene> Scenes { get; set; }
    }
}
