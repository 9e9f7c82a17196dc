/*
 * Registers a phone account linked to a WeChat identity by posting the open id, nickname, mobile
 * number, verification code and password to /pcapi/user/wxregister. ProcessData records the reply
 * code and, on code 1 with data, parses the user info.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using RestSharp;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class NetWechatRegister : OPNetBase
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
                // The rid is stored only inside this branch, unlike in NetUserRegister. A reply
                // whose token equals the current one therefore leaves both the global user id and
                // the token unchanged.
                if (string.IsNullOrEmpty(UserInfo.Token) || UserInfo.Token != OPNetBase.Token)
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
                openId = OpenId,
                nickName = WXNickName,
                mobile = Mobile,
                verifyCode = VerifyCode,
                password = Password
            };
        }

        public NetWechatRegister(string open_id, string wx_nickname, string mobile, string verifyCode, string password)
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
