/*
 * Maps one notice entry from JSON to a numeric id, a title, a link and an image reference.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class GameInfoNotice 
    {
        [JsonProperty("id")]
        public int ID { get; set; }
        /// <summary>
        /// Callers use the property name Ttitle, while the JSON key stays title.
        /// </summary>
        [JsonProperty("title")]
        public string Ttitle { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("img")]
        public string Image { get; set; }
    }
}
