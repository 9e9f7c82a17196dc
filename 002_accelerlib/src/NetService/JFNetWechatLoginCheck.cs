/*
 * Checks a WeChat login code. The raw reply code is kept as an int. Codes 1 and 5 both yield a
 * parsed OPUserInfo. Only code 1 also sets the global user ID and calls UpdateToken, without
 * comparing tokens.
 */
using accelerlib.NetService.Model;
using accelerlib.NetService.OPRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetWechatLoginCheck : OPNetBase
    {
        public int CodeType { get; private set; }
        public string Code { get; private set; }
        public OPUserInfo UserInfo { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            CodeType = res.Code;
            if (res.Data != null && (res.Code == 1 || res.Code == 5))
            {
                UserInfo = SerializationHelper.ScriptDeserialize<OPUserInfo>(res.Data.ToString());
                // Code 5 fills UserInfo but leaves the user ID and the token untouched.
                if (res.Code == 1)
                {
                    OPNetGlobalSetting.SetOPUserID(UserInfo.Rid);
                    UpdateToken(UserInfo.Token);
                }
            }
        }

        public override object GetPostBody()
        {
            return new
            {
                Code = Code,
            };
        }


        public JFNetWechatLoginCheck(string code) : base()
        {
            Code = code;
            Path = "/pcapi/user/checkwxinfobycode";
            Method = Method.Post;
        }
    }
}
