/*
 * Holds device and channel fields whose lowercase property names carry no JsonProperty attributes,
 * so Newtonsoft uses those names themselves as JSON keys when it writes or reads them.
 */
using Newtonsoft.Json;
namespace accelerlib.NetService.Model
{
    public class OPDeviceHeader
    {
        public int vc { get; set; }
        public string vn { get; set; }
        public int chid { get; set; }
        public string chidname { get; set; }
        public string scchidname { get; set; }
        public int rid { get; set; }
        public string product { get; set; }
        public int productId { get; set; }
        public string ochid { get; set; }
        public string deviceId { get; set; }
        public int subchid { get; set; }
        public string apiPublicFlag { get; set; }
        public string osVersion { get; set; }
    }
}
