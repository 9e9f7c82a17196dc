/*
 * Fetches the user's redeem-code list without overriding the body. When the reply has code 1 and
 * carries data, it parses it into an OPUserCodeListRes.
 */
using accelerlib.NetService.OPRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System.Net.Http;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    /// <summary>
    /// 获取CDK兑换码列表
    /// </summary>
    public class JFNetGetUserCodeList : OPNetBase
    {
        public OPUserCodeListRes CodeListRes { get; private set; }
        /// <summary>
        /// A failed parse throws out of this method. Any other code, or missing data, leaves
        /// CodeListRes null.
        /// </summary>
        protected override void ProcessData(OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                CodeListRes = SerializationHelper.ScriptDeserialize<OPUserCodeListRes>(res.Data.ToString());
            }
        }

        public JFNetGetUserCodeList() : base()
        {
            Path = "/pcapi/cdkey/get/list";
            Method = Method.Post;
            CheckToken = true;
        }
    }
}
