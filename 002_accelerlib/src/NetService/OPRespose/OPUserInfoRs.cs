/*
 * Login reply that pairs user info with the server's sign; NetUserLogin reads both values.
 */
using accelerlib.NetService.Model;
using Newtonsoft.Json;

namespace accelerlib.NetService.OPRespose
{
    public class OPUserInfoRs 
    {

        [JsonProperty("userInfo")]
        public OPUserInfo UserInfo { get; private set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }
    }
}
