/*
 * Holds the per-game default acceleration settings that JFGameInfo.GetDefSetting parses from its
 * user-defined field: node fill options, an ICMP delay and proxy switch, host mappings and a
 * random node selection flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class OPAccDefSetting 
    {
        [JsonProperty("nodeFillSite")]
        public int NodeFillSite { get; set; }

        [JsonProperty("nodeFillDownload")]
        public int NodeFillDownload { get; set; }

        /// <summary>
        /// The ICMP delay is read as text, while the other switches here are ints.
        /// </summary>
        [JsonProperty("icmpDelay")]
        public string ICMPDelay { get; set; }

        [JsonProperty("icmpProxy")]
        public int ICMPProxy { get; set; }
        /// <summary>
        /// Hosts配置
        /// </summary>
        [JsonProperty("hosts")]
        public List<HostConfig> Hosts { get; set; }

        [JsonProperty("nodeSelectRandom")]
        public int NodeSelectRandom { get; set; }
    }
}
