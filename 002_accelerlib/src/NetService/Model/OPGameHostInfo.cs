/*
 * One entry of JFGameInfo.Hosts, mapping a domain to an IP, with a numeric id and an int enable
 * flag.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class OPGameHostInfo
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("ip")]
        public string IP { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }
        [JsonProperty("enable")]
        public int Enable { get; set; }
    }


}
