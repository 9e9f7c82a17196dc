/*
 * Models one user message from JSON, along with two small nested shapes for display position and
 * target rid. Remark is kept raw, and its meaning depends on TabType. "notify" is parsed as
 * RemarkNotify and "user_relate" as RemarkUserRelate. Both helpers below parse Remark again on
 * every call and cache nothing.
 */
namespace accelerlib.NetService.Model
{
    public class ShowPosition
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "homePage")]

        public int HomePage { get; set; }

    }
    public class UserTarget
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "rid")]
        public int Rid { get; set; }
    }
    public class UserMessageInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "tabType")]
        public string TabType { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "msgType")]
        public int MsgType { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "actionUrl")]
        public string ActionUrl { get; set; }

        /// <summary>
        /// Typed as object because its shape varies with TabType; it is parsed only through its
        /// ToString text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "remark")]
        public object Remark { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "createTime")]
        public string CreateTime { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "startTime")]
        public string StartTime { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "endTime")]
        public string EndTime { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "period")]
        public string Period { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "showStatus")]
        public string ShowStatus { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "showPosition")]
        public ShowPosition ShowPosition { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "user_target")]
        public UserTarget UserTarget { get; set; }

        /// <summary>
        /// Returns false for any TabType other than "notify", without touching Remark. For
        /// "notify", Remark must be non-null. The result is true when the parsed Detail is null,
        /// empty or whitespace, and false when it has text.
        /// </summary>
        public bool IsDetailContextNull
        {
            get
            {
                if (this.TabType != "notify")
                {
                    return false;
                }

                RemarkNotify r = SerializationHelper.ScriptDeserialize<RemarkNotify>(this.Remark.ToString());
                return string.IsNullOrWhiteSpace(r.Detail);
            }
        }

        /// <summary>
        /// Matching on TabType is exact and case-sensitive. Any other value, including null,
        /// returns null, so callers must check the result before casting it to RemarkNotify or
        /// RemarkUserRelate.
        /// </summary>
        public IRemarkData GetRemarkData()
        {
            switch (this.TabType)
            {
                case "notify":
                    return SerializationHelper.ScriptDeserialize<RemarkNotify>(this.Remark.ToString());

                case "user_relate":
                    return SerializationHelper.ScriptDeserialize<RemarkUserRelate>(this.Remark.ToString());
                default:
                    return null;
            }
        }
    }
}
