/*
 * Registers a phone account by posting the mobile number, verification code and password to
 * /pcapi/user/register. ProcessData keeps the reply code in CodeType. On code 1 with data, it
 * parses the user info directly, not wrapped with a sign as in login. It then stores the rid
 * globally and passes the returned token to UpdateToken when that token is empty or differs from
 * the current one.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using RestSharp;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class NetUserRegister : OPNetBase
    {
        public string Mobile { get; private set; }
        public string VerifCode { get; private set; }
        public string Password { get; private set; }
        public OPUserInfo UserInfo { get; private set; }
        public OPCodeType CodeType { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            // Recorded for every reply, so a failed registration still exposes its code.
            CodeType = (OPCodeType)res.Code;
            if (res.Data != null && res.Code == 1)
            {
                UserInfo = SerializationHelper.ScriptDeserialize<OPUserInfo>(res.Data.ToString());
                OPNetGlobalSetting.SetOPUserID(UserInfo.Rid);
                if (string.IsNullOrEmpty(UserInfo.Token) || UserInfo.Token != OPNetBase.Token)
                {
                    UpdateToken(UserInfo.Token);
                }
            }

        }

        public override object GetPostBody()
        {
            return new
            {
                mobile = Mobile,
                verifyCode = VerifCode,
                password = Password
            };
        }

        public NetUserRegister(string mobile, string verifyCode, string password)
        {
            Mobile = mobile;
            VerifCode = verifyCode;
            Password = password;
            Path = "/pcapi/user/register";
            Method = Method.Post;
        }
    }
}
