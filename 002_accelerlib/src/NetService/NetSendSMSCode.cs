/*
 * Asks the server to send an SMS code to a mobile number by POST, with the code type sent as its
 * integer value. A reply with code 1 and data is not read further. Any other reply, including code
 * 1 without data, logs a warning with the code.
 */
using System;
using Serilog;

using accelerlib.NetService.Enum;
using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    public class NetSendSMSCode : OPNetBase
    {
        public string Mobile { get; private set; }
        public OPSMSTYPE Type { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
            }
            else
            {
                Log.Logger.Warning($"server error :{res.Code}");
            }
        }
        public override object GetPostBody()
        {
            return new OPSendSMSMobileBody(Mobile, (int)Type);
        }
        public NetSendSMSCode(OPSMSTYPE type, string mobile) : base()
        {
            Mobile = mobile;
            Type = type;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/user/sendsmscode";
        }
    }
}
