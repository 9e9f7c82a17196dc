/*
 * Registers a user from WeChat details, the open ID and nickname, together with a mobile number, a
 * verification code and a password. The code of every reply is kept as an OPCodeType. On code 1
 * with data, the reply is parsed as an OPUserInfo.
 */
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetWechatRegister : OPNetBase
    {
        public string OpenId { get; private set; }
        public string WXNickName { get; private set; }
        public string Mobile { get; private set; }
        public string VerifyCode { get; private set; }
        public string Password { get; private set; }
        public OPCodeType CodeType { get; private set; }
        public OPUserInfo UserInfo { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            CodeType = (OPCodeType)res.Code;
            if (res.Data != null && res.Code == 1)
            {
                UserInfo = SerializationHelper.ScriptDeserialize<OPUserInfo>(res.Data.ToString());
                // The global user ID and the token both change only when the returned token is
                // null, empty or different from the current one. An equal, non-empty token leaves
                // the user ID untouched as well as the token.
                if (string.IsNullOrEmpty(UserInfo.Token) || UserInfo.Token != Token)
                {
                    OPNetGlobalSetting.SetOPUserID(UserInfo.Rid);
                    UpdateToken(UserInfo.Token);
                }
            }
        }

        public override object GetPostBody()
        {
            // All five fields are sent every time, empty or not.
            return new
            {
                OpenId = OpenId,
                WXNickName = WXNickName,
                Mobile = Mobile,
                VerifyCode = VerifyCode,
                Password = Password
            };
        }

        public JFNetWechatRegister(string open_id, string wx_nickname, string mobile, string verifyCode, string password) : base()
        {
            OpenId = open_id;
            WXNickName = wx_nickname;
            Mobile = mobile;
            VerifyCode = verifyCode;
            Password = password;
            Path = "/pcapi/user/wxregister";
            Method = Method.Post;
        }
    }
}
