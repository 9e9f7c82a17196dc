/*
 * DNS proxy settings that JFGameInfo exposes as DnsConfig. The upstream servers and the forwarded
 * domains are each kept as a single string, and every on/off option is an int flag rather than a
 * bool.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public  class OPDnsProxyConfig 
    {
        [JsonProperty("upstreams")]
        public  string UPStreams { get; set; }
        [JsonProperty("isCache")]
        public int IsCache { get; set; }
        [JsonProperty("isDisableIpv6")]
        public int IsDisableIPV6 { get; set; }
        [JsonProperty("isConcurrentQuery")]
        public int IsConcurrentQuery { get; set; }
        [JsonProperty("isFastAddress")]
        public int IsFastAddress { get; set; }
        [JsonProperty("fwdDomains")]
        public string FwdDomains { get; set; }
    }   
}
