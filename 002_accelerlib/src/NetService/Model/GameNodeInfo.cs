/*
 * Describes one proxy node as the server sends it: its address and port, a key, region, alias and
 * carrier labels, a proxy type number, a URL used for hit checks, and optional plugin name and
 * options. OPGetNodesRes carries these records in its node list and also as its single download,
 * login and cf-download entries.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class GameNodeInfo 
    {
        [JsonProperty("id")]
        public int ID { get; set; }
        [JsonProperty("ip")]
        public string IP { get; set; }
        [JsonProperty("port")]
        public int Port { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        /// <summary>
        /// The property UP binds to the JSON key uo, so the server field must carry that exact key
        /// for the value to arrive.
        /// </summary>
        [JsonProperty("uo")]
        public string UP { get; set; }
        [JsonProperty("outup")]
        public string OutUP { get; set; }
        [JsonProperty("region")]
        public string Region { get; set; }
        [JsonProperty("alias")]
        public string Alias { get; set; }
        [JsonProperty("locationIp")]
        public string LocationIP { get; set; }
        [JsonProperty("proxyType")]
        public int ProxyType { get; set; }
        [JsonProperty("carrier")]
        public string Carrier { get; set; }
        /// <summary>
        /// 节点命中检查URL
        /// </summary>
        [JsonProperty("detectUrl")]
        public string DetectUrl { get; set; }
        [JsonProperty("pluginName")]
        public string PluginName { get; set; }
        [JsonProperty("pluginOption")]
        public string PluginOption { get; set; }
        [JsonProperty("regionReal")]
        public string RegionReal { get; set; }
    }
}
