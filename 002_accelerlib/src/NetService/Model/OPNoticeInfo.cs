/*
 * JSON shape for one notice, giving an integer id, a title, an icon and a url, each bound to a
 * lowercase key.
 */
namespace accelerlib.NetService.Model
{
    public class OPNoticeInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public int ID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

    }
}
