/*
 * JSON shape for an update offer: a download url, its md5 text, a content string, and a version
 * name read from the short key "vn".
 */
namespace accelerlib.NetService.Model
{
    public class OPUpdateInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "md5")]
        public string MD5 { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "vn")]
        public string VerName { get; set; }
    }
}
