/*
 * Holds the remark payload for messages whose TabType is "user_relate".
 * UserMessageInfo.GetRemarkData builds it from the raw Remark, giving user icon, nickname, image
 * and quote.
 */
namespace accelerlib.NetService.Model
{
    public class RemarkUserRelate:IRemarkData
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "userIcon")]
        public string UserIcon { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "userNickname")]
        public string UserNickName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "img")]
        public string Img { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "quote")]
        public string Quote { get; set; }
    }
}
