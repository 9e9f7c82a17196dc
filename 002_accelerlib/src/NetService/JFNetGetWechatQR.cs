/*
 * Gets a WeChat login QR code URL with a GET request and keeps only the Url field of the
 * OPWechatQRRs reply.
 */
using accelerlib.NetService.OPRespose;
using accelerlib.NetService.Model;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System.Net.Http;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetGetWechatQR : OPNetBase
    {
        public string QRUrl { get; private set; }

        /// <summary>
        /// QRUrl stays null when the code is not 1 or the data is missing. A parse error is not
        /// caught here.
        /// </summary>
        protected override void ProcessData(OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                var rs = SerializationHelper.ScriptDeserialize<OPWechatQRRs>(res.Data.ToString());
                QRUrl = rs.Url;
            }
        }

        public JFNetGetWechatQR() : base()
        {
            Path = "/pcapi/user/wxloginauthQRcode";
            Method = Method.Get;

        }
    }
}
