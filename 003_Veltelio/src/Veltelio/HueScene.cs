/*
 * Data holder for a scene; only name and lights bind to JSON keys, while SceneId and ZoneName have
 * no attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Veltelio
{
    public class HueScene
    {
        public string SceneId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("lights")]
        public List<string> Lights { get; set; }

        public string ZoneName { get; set; }
    }
}
