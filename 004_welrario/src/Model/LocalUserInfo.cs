using Newtonsoft.Json;

namespace welrario.Model
{
    /// <summary>
    /// The properties map to the JSON keys rid and isAdult. IsAdult is 1 or 2, as its note says.
    /// </summary>
    public class LocalUserInfo
    {
        /// <summary>
        /// 版本id
        /// </summary>
        [JsonProperty("rid")]
        public int Rid { get; set; }
        /// <summary>
        /// 是否成年：1成年 2未成年
        /// </summary>
        [JsonProperty("isAdult")]
        public int IsAdult { get; set; }
    }
}
