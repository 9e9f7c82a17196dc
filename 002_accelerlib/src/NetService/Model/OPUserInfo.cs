/*
 * Declares three data shapes. OPUserInfo is the account profile bound from JSON, which mixes
 * identity strings, integer status fields, a token and its expire value. QiNiuTokenInfo is a token
 * paired with upload and domain strings. RegChannelInfo has four channel strings and no JSON
 * attributes.
 */
namespace accelerlib.NetService.Model
{
    public class OPUserInfo
    {
        /// <summary>
        /// Typed as ulong, so the JSON value must be a non-negative integer within 64 bits or
        /// deserialization fails.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "veriStr")]
        public ulong VeriStr { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "hasBetaTest")]
        public int HasBetaTest { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "username")]
        public string UserName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "vip")]
        public int VIP { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "rid")]
        public int Rid { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "nickname")]
        public string NickName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "sex")]
        public int Sex { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "birthday")]
        public string Birthday { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "headIconUrl")]
        public string HeadIconUrl { get; set; }

        /// <summary>
        /// Held as a 32-bit int, so the JSON number must fit that range.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "vipEndTime")]
        public int VipEndTime { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "phoneNum")]
        public string PhoneNum { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "isset_pwd")]
        public int IssetPwd { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "open_id")]
        public string OpenId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "wx_nickname")]
        public string WXNickName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "isVerified")]
        public int IsVerified { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "idNumber")]
        public string IdNumber { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "realUsername")]
        public string RealUsername { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "isAdult")]
        public int IsAdult { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "nickstu")]
        public int Nickstu { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "headstu")]
        public int Headstu { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "expire")]
        public int Expire { get; set; }

        /// <summary>
        /// Defaults to 1 because Json.NET sets only the keys that are present. A payload without
        /// "flag" leaves it at 1, not 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "flag")]
        public int Flag { get; set; } = 1;

    }

    public class QiNiuTokenInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "upload")]
        public string Upload { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }
    }

    /// <summary>
    /// Without attributes, any JSON binding relies on the property names themselves.
    /// </summary>
    public class RegChannelInfo
    {
        public string MainChannel { get; set; }
        public string ScChannel { get; set; }

        public string OChannel { get; set; }
        public string OScChannel { get; set; }
    }
}
