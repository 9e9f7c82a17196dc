/*
 * Refreshes the session token. When the reply has code 1 and carries data, the token in the
 * OPTokenRes is passed to UpdateToken. Any other reply logs a warning with its code.
 */
using accelerlib.NetService.OPRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetRefreshToken : OPNetBase
    {
        protected override void ProcessData(OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                var rs = SerializationHelper.ScriptDeserialize<OPTokenRes>(res.Data.ToString());
                // A parse error is not caught here, so it skips UpdateToken and leaves the method.
                UpdateToken(rs.Token);
            }
            else
            {
                Log.Logger.Warning($"token refresh failed {res.Code}");
            }
        }

        public JFNetRefreshToken() : base()
        {
            Method = RestSharp.Method.Post;
            Path = "/jifeng/token/refresh";
            CheckToken = true;
        }
    }
}
