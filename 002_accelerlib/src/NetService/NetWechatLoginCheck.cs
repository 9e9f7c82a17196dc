/*
 * Checks a WeChat authorization code by posting it to /pcapi/user/checkwxinfobycode. ProcessData
 * parses user info for reply code 1 or 5. Only code 1 stores the rid and updates the shared token;
 * for code 5, UserInfo is filled but global state stays untouched.
 */
using accelerlib.NetService.Model;
using RestSharp;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class NetWechatLoginCheck : OPNetBase
    {
        public int CodeType { get; private set; }
        public string Code { get; private set; }
        public OPUserInfo UserInfo { get; private set; }
        protected override void ProcessData(OPNetResposeBase res)
        {
            // Kept as a raw int here, while sibling requests cast the code to OPCodeType.
            CodeType = res.Code;
            if (res.Data != null && (res.Code == 1 || res.Code == 5))
            {
                UserInfo = SerializationHelper.ScriptDeserialize<OPUserInfo>(res.Data.ToString());
                if (res.Code == 1)
                {
                    OPNetGlobalSetting.SetOPUserID(UserInfo.Rid);
                    // The token is replaced without comparing it to OPNetBase.Token first.
                    UpdateToken(UserInfo.Token);
                }
            }

        }

        public override object GetPostBody()
        {
            return new
            {
                code = Code,
            };
        }

        public NetWechatLoginCheck(string code)
        {
            Code = code;
            Path = "/pcapi/user/checkwxinfobycode";
            Method = Method.Post;
        }
    }
}
