/*
 * Holds a token string and an int expire value read from JSON.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.OPRespose
{
    public class OPTokenRes
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("expire")]
        public int Expire { get; set; }
    }
}
