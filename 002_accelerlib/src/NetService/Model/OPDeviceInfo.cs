/*
 * Maps the device id, its creation date as a string and an int new-user flag from the server.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class OPDeviceInfo
    {
        [JsonProperty("device_id")]
        public string DeviceID { get; set; }
        [JsonProperty("create_date")]
        public string CreateDate { get; set; }
        [JsonProperty("is_new_user")]
        public int IsNewUser { get; set; }
    }
}
