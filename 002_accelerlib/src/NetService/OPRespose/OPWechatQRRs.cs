/*
 * Holds the single url value of a WeChat QR reply.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.OPRespose
{
    public  class OPWechatQRRs
    {
        [JsonProperty("url")]
        public  string Url { get; set; }
    }
}
