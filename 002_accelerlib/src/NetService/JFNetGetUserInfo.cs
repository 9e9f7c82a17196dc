/*
 * Checks the current user's info. The body carries only a timestamp encrypted with the inherited
 * AesKey. A reply with code 1 yields the UserInfo inside an OPUserInfoRs wrapper.
 */
using accelerlib.NetService.Model;
using accelerlib.NetService.OPRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System.Runtime.Versioning;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    [SupportedOSPlatform("windows")]
    public class JFNetGetUserInfo : OPNetBase
    {
        public OPUserInfo UserInfo { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                var rs = SerializationHelper.ScriptDeserialize<OPUserInfoRs>(res.Data.ToString());
                // Only the nested UserInfo is kept and the wrapper is dropped. A parse error is
                // not caught here.
                UserInfo = rs.UserInfo;
            }
        }

        public override object GetPostBody()
        {
            // The timestamp is turned into text first, so the value sent under td is that digit
            // string encrypted.
            string curTime = TimeHelper.GetALNetTimestamp().ToString();
            string timeStr = EncryptHelper.AesEncrypt(curTime, AesKey);
            var req = new
            {
                td = timeStr
            };
            return req;
        }

        public JFNetGetUserInfo() : base()
        {
            CheckToken = true;
            Path = "/jifeng/user/checkinfo";
            Method = Method.Post;
        }
    }
}
