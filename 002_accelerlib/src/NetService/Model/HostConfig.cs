/*
 * One mapping of an IP to a domain, read from the hosts list of OPAccDefSetting.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class HostConfig 
    {
        [JsonProperty("ip")]
        public string IP { get; set; }
        [JsonProperty("domain")]
        public string Domain { get; set; }
    }
}
