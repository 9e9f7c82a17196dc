/*
 * Posts one CD key for redemption. The key is fixed at construction and no response data is read.
 */
using Newtonsoft.Json;
using RestSharp;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetSubmitCdkey : OPNetBase
    {
        protected string CdKey { get; private set; }

        public override object GetPostBody()
        {
            var req = new
            {
                CdKey = CdKey
            };
            return req;
        }

        public JFNetSubmitCdkey(string cdkey) : base()
        {
            CdKey = cdkey;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/cdkey/set/submit";
            CheckToken = true;
        }
    }
}
