/*
 * Logs a user in by mobile number with either a password or a verification code. Either body
 * carries an AES-encrypted timestamp under td. GetPostBody picks the body by login type and keeps
 * its compact JSON in CurrentBodyJson, so that text exists only after the body has been built.
 * ProcessData records the reply code as an OPCodeType on every reply. On code 1 it also keeps the
 * user info, sets the global user ID and updates the token when needed.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using accelerlib.NetService.OPRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Runtime.Versioning;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    [SupportedOSPlatform("windows")]
    public class JFNetUserLogin : OPNetBase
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
            // This is set before the success check, so callers can read the code of a failed login
            // too.
            CodeType = (OPCodeType)res.Code;
            if (res.Data != null && res.Code == 1)
            {
                var rs = SerializationHelper.ScriptDeserialize<OPUserInfoRs>(res.Data.ToString());
                UserInfo = rs.UserInfo;
                OPNetGlobalSetting.SetOPUserID(UserInfo.Rid);
                // UpdateToken runs when the new token is null, empty or different from the current
                // one. Only an equal, non-empty token skips it.
                if (string.IsNullOrEmpty(rs.UserInfo.Token) || rs.UserInfo.Token != Token)
                {
                    UpdateToken(rs.UserInfo.Token);
                }
            }
        }

        public override object GetPostBody()
        {
            string curTime = TimeHelper.GetALNetTimestamp().ToString();
            string timeStr = EncryptHelper.AesEncrypt(curTime, AesKey);
            // Only PASSSWORD selects the password body. Every other value, including undefined
            // ones, sends Mobile, VerifyCode and td.
            switch (Type)
            {
                case OPLOGINTYPE.PASSSWORD:
                    {
                        var reqPW = new
                        {
                            Mobile = Mobile,
                            Password = Password,
                            td = timeStr,
                        };
                        // CurrentBodyJson is overwritten on each call, so it holds the latest body
                        // built.
                        CurrentBodyJson = SerializationHelper.GetSerialization(reqPW, Formatting.None, null);
                        return reqPW;
                    }

                default:
                    {
                        var reqSN = new
                        {
                            Mobile = Mobile,
                            VerifyCode = VerifCode,
                            td = timeStr
                        };
                        CurrentBodyJson = SerializationHelper.GetSerialization(reqSN, Formatting.None, null);
                        return reqSN;
                    }
            }
        }



        /// <summary>
        /// password and verifyCode default to empty, and the type decides which of them is sent.
        /// </summary>
        public JFNetUserLogin(string mobile, OPLOGINTYPE type, string password = "", string verifyCode = "") : base()
        {
            Mobile = mobile;
            Password = password;
            VerifCode = verifyCode;
            Path = "/jifeng/user/login";
            Type = type;
            Method = Method.Post;
        }
    }
}
