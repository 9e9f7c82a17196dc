/*
 * Registers a user with a mobile number, a verification code and a password. The code of every
 * reply is kept as an OPCodeType. On code 1 with data, the reply is parsed directly as an
 * OPUserInfo, without the wrapper that login uses. It then sets the global user ID and updates the
 * token, unless the returned token is non-empty and equal to the current one.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetUserRegister : OPNetBase
    {
        public string Mobile { get; private set; }
        public string VerifCode { get; private set; }
        public string Password { get; private set; }
        public OPUserInfo UserInfo { get; private set; }
        public OPCodeType CodeType { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            CodeType = (OPCodeType)res.Code;
            if (res.Data != null && res.Code == 1)
            {
                // A parse error is not caught here, and by then CodeType is already set.
                UserInfo = SerializationHelper.ScriptDeserialize<OPUserInfo>(res.Data.ToString());
                OPNetGlobalSetting.SetOPUserID(UserInfo.Rid);
                if (string.IsNullOrEmpty(UserInfo.Token) || UserInfo.Token != Token)
                {
                    UpdateToken(UserInfo.Token);
                }
            }
        }

        public override object GetPostBody()
        {
            return new
            {
                Mobile = Mobile,
                VerifyCode = VerifCode,
                Password = Password,
            };
        }


        /// <summary>
        /// All three arguments are required; none has a default.
        /// </summary>
        public JFNetUserRegister(string mobile, string verifyCode, string password) : base()
        {
            Mobile = mobile;
            VerifCode = verifyCode;
            Password = password;
            Path = "/jifeng/user/register";
            Method = Method.Post;
        }
    }
}
