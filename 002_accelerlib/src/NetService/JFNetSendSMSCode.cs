/*
 * Asks for an SMS code to be sent to a mobile number for a given purpose type, which is sent as
 * its integer value. A successful reply stores nothing. Only a non-1 code or missing data is
 * handled, by logging a warning.
 */
using accelerlib.NetService.Enum;
using accelerlib.OPRespose.Model;
using Newtonsoft.Json;
using RestSharp;
using Serilog;

namespace accelerlib.NetService
{
    public class JFNetSendSMSCode : OPNetBase
    {
        public string Mobile { get; private set; }
        public OPSMSTYPE Type { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            // Code 1 without data also falls into the warning branch.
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
            return new
            {

                Mobile = Mobile,
                Type = (int)Type
            };
        }

        public JFNetSendSMSCode(OPSMSTYPE type, string mobile) : base()
        {
            Mobile = mobile;
            Type = type;
            Method = RestSharp.Method.Post;
            Path = "/jifeng/sms/sendcode";
        }
    }
}
