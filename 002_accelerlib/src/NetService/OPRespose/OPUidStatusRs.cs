/*
 * Account status flags kept as ints. IsRegister has a private setter, which Newtonsoft still fills
 * because JsonProperty marks the property.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.OPRespose
{
    public class OPUidStatusRs 
    {
        /// <summary>
        /// 是否已注册
        /// </summary>
        [JsonProperty("isRegister")]
        public int IsRegister { get; private set; }
        /// <summary>
        /// 是否已设置密码
        /// </summary>
        [JsonProperty("isSetPwd")]
        public int IsSetPwd { get; set; }
    }
}
