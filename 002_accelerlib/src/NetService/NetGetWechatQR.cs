/*
 * Requests a WeChat login QR code by GET. ProcessData keeps only the Url field of a reply with
 * code 1 and data in QRUrl and leaves it unset otherwise.
 */
using Serilog;

using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    public class NetGetWechatQR : OPNetBase
    {
        public string QRUrl { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                QRUrl = SerializationHelper.ScriptDeserialize<OPWechatQRRs>(res.Data.ToString()).Url;
            }
        }
        public NetGetWechatQR() : base()
        {
            Path = "/pcapi/user/wxloginauthQRcode";
            Method = RestSharp.Method.Get;
        }
    }
}
