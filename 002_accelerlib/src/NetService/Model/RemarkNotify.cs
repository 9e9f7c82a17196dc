/*
 * Holds the remark payload for messages whose TabType is "notify". UserMessageInfo.GetRemarkData
 * builds it from the raw Remark, and IsDetailContextNull tests its Detail. Content fields and
 * detail fields are bound separately, each with its own image and action text.
 */
namespace accelerlib.NetService.Model
{
    public class RemarkNotify:IRemarkData
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "contentImg")]
        public string ContentImg { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "contentActionText")]
        public string ContentActionText { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "detail")]
        public string Detail { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "detailImg")]
        public string DetailImg { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "detailActionUrl")]
        public string DetailActionUrl { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "detailActionText")]
        public string DetailActionText { get; set; }
    }
}
