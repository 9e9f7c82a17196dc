/*
 * Sends a phone login, either by password or by verification code, and applies a successful reply
 * to shared state. GetPostBody picks the body by Type, adds the current network timestamp
 * encrypted with AesKey, and keeps the body's JSON text in CurrentBodyJson. ProcessData always
 * records the reply code. On code 1 it parses the user info and sign, stores the rid globally,
 * logs the server sign beside a locally built MD5, and replaces the shared token when needed.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using accelerlib.NetService.OPRespose;
using RestSharp;
using Serilog;
using System;
using System.Runtime.Versioning;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    [SupportedOSPlatform("windows")]
    public class NetUserLogin : OPNetBase
    {
        public OPLOGINTYPE Type { get; private set; }
        public string Mobile { get; private set; }
        public string Password { get; private set; }
        public string VerifCode { get; private set; }
        public OPUserInfo UserInfo { get; private set; }
        public string CurrentBodyJson { get; private set; }
        public OPCodeType CodeType { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            // The code is set before the success check, so callers can read it on a failed login
            // too.
            CodeType = (OPCodeType)res.Code;
            if (res.Data != null && res.Code == 1)
            {
                OPUserInfoRs userinfo = SerializationHelper.ScriptDeserialize<OPUserInfoRs>(res.Data.ToString());
                UserInfo = userinfo.UserInfo;
                OPNetGlobalSetting.SetOPUserID(UserInfo.Rid);
                // The local sign is the lowercase MD5 of "pc", then the user info JSON, then a
                // fixed suffix. The code here only logs it beside the server sign.
                string src = "pc" + SerializationHelper.GetSerialization(userinfo.UserInfo) + "dradevo";
                string md5 = EncryptHelper.GetMD5String(src).ToLower();
                Log.Logger.Debug("s_sign:" + userinfo.Sign + " l_sign=" + md5);
                // An empty returned token, or one that differs from OPNetBase.Token, goes to
                // UpdateToken; an equal token skips the update.
                if (string.IsNullOrEmpty(userinfo.UserInfo.Token) || userinfo.UserInfo.Token != OPNetBase.Token)
                {
                    UpdateToken(userinfo.UserInfo.Token);
                }
            }
        }

        public override object GetPostBody()
        {
            
            // The same encrypted timestamp goes into both body shapes.
            string time = TimeHelper.GetALNetTimestamp().ToString();
            string time_encrypt = EncryptHelper.AesEncrypt(time, AesKey);
            switch (Type)
            {
                case OPLOGINTYPE.PWD:
                    {
                        var data = new
                        {
                            mobile = Mobile,
                            password = Password,
                            time = time_encrypt
                        };
                        CurrentBodyJson = SerializationHelper.GetSerialization(data);
                        return data;
                    }
                // Every type other than PWD sends the verification code in place of the password.
                default:
                    {
                        var data = new
                        {
                            mobile = Mobile,
                            verifyCode = VerifCode,
                            time = time_encrypt
                        };
                        CurrentBodyJson = SerializationHelper.GetSerialization(data);
                        return data;
                    }
            }
        }

        public NetUserLogin(string mobile, OPLOGINTYPE type, string password = "", string verifyCode = "")
        {
            Mobile = mobile;
            Password = password;
            VerifCode = verifyCode;
            Path = "/pcapi/user/login";
            Type = type;
            Method = Method.Post;
        }
    }
}
