/*
 * Builds the update check. The constructor stores the version name, channel, branch and
 * sub-channel, sets a GET to /pcapi/update and turns on token checking. GetParameters sends those
 * four values as query parameters, and ProcessData parses a successful reply into Info.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using RestSharp;
using System.Collections.Generic;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class NetUpdate : NetUpdateBase
    {
        protected override void ProcessData(OPNetResposeBase res)
        {
            // Any code other than 1, or missing data, leaves Info unchanged.
            if (res.Data != null && res.Code == 1)
            {
                Info = SerializationHelper.ScriptDeserialize<OPUpdateInfo>(res.Data.ToString());
                // Details are logged only in super mode.
                if (AppHelper.IsSuperMode)
                    Serilog.Log.Information($"update ver->{Info.VerName} url->{Info.Url} content->{Info.Content} md5->{Info.MD5}");
            }
        }

        public override Dictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string>
            {
                { "vn", VerName }, 
                { "channel", Channel }, 
                { "branch", Branch },
                { "subchid", Subchid }
            };
        }

        public NetUpdate(string vn, string chanel_name, string branch,string subchid)
        {
            VerName = vn;
            Channel = chanel_name;
            Branch = branch;
            Subchid = subchid;
            Method = Method.Get;
            Path = "/pcapi/update";
            CheckToken = true;
        }

    }
}
