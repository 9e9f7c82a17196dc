/*
 * Checks the current user's info by POST with CheckToken set, and is marked Windows-only.
 * GetPostBody AES-encrypts the current network timestamp with the inherited AesKey and sends the
 * cipher text. ProcessData deserializes the reply and keeps only its UserInfo part.
 */
using accelerlib.NetService.Model;
using accelerlib.NetService.OPRespose;

using System.Runtime.Versioning;

namespace accelerlib.NetService
{
    [SupportedOSPlatform("windows")]
    public class NetGetUserInfo : OPNetBase
    {
        public OPUserInfo? UserInfo { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase? res)
        {
            if (res.Data != null && res.Code == 1)
            {
                var userinfors = SerializationHelper.ScriptDeserialize<OPUserInfoRs>(res.Data.ToString());
                UserInfo = userinfors.UserInfo;
            }
        }
        public override object? GetPostBody()
        {
            // The timestamp is turned into its string form before encryption, so the string is
            // what gets encrypted.
            var timestamp = TimeHelper.GetALNetTimestamp().ToString();
            var aeskey = AesKey;
            var encryptTimestamp = EncryptHelper.AesEncrypt(timestamp, aeskey);
            return new OPGetUserInfoBody(encryptTimestamp);
        }
        public NetGetUserInfo() : base()
        {
            CheckToken = true;
            Path = "/pcapi/user/check-user-info";
            Method = RestSharp.Method.Post;
        }

    }
}
