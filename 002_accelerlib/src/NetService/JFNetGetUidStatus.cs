/*
 * Posts a user ID and reads back its status. When the reply has code 1 and carries data, the
 * status is parsed into an OPUidStatusRs. The ID is private and set only through the constructor.
 * Parse errors are logged and leave Res null.
 */
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Reflection;
using accelerlib.NetService.OPRespose;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetGetUidStatus : OPNetBase
    {
        private string Uid { get; set; }
        public OPUidStatusRs Res { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    Res = SerializationHelper.ScriptDeserialize<OPUidStatusRs>(res.Data.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            // The ID is sent exactly as given, whether empty or null.
            return new
            {
                Uid = Uid
            };
        }

        public JFNetGetUidStatus(string uid) : base()
        {
            Uid = uid;
            Path = "/jifeng/user/phonestatus";
            Method = Method.Post;
            CheckToken = true;
        }
    }
}
