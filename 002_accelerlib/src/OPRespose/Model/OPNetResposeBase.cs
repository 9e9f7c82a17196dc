/*
 * Common reply envelope mapped from the JSON fields code, msg and data. The requests above treat
 * Code 1 as success and parse Data again from its text form into their own types.
 */
using accelerlib.OPRespose.Model;
using Newtonsoft.Json;

namespace accelerlib.OPRespose.Model
{
    public class OPNetResposeBase
    {
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        [JsonProperty(PropertyName = "msg")]
        public string Msg { get; set; }

        /// <summary>
        /// 返回内容
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public object? Data { get; set; }
    }
}
