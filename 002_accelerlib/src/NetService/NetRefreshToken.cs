/*
 * Renews the session token with a POST to the refresh path, with CheckToken set. A reply with code
 * 1 and data yields a token that is handed to UpdateToken. Any other reply only logs a warning
 * with the code.
 */
using Serilog;
using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    public class NetRefreshToken : OPNetBase
    {
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                var user_token = SerializationHelper.ScriptDeserialize<OPTokenRes>(res.Data.ToString());
                UpdateToken(user_token.Token);
            }
            else
            {
                Log.Logger.Warning($"token refresh failed {res.Code}");
            }
        }
        public NetRefreshToken() : base()
        {
            Method = RestSharp.Method.Post;
            Path = "/pcapi/user/refreshtoken";
            CheckToken = true;
        }
    }
}
