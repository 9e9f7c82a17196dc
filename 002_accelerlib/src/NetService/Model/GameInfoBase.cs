/*
 * Base model for the id and name that game JSON records share; both are kept as strings.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class GameInfoBase 
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

    }
}
