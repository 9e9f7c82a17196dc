/*
 * Looks up the status of one user id by POST to the phone status path, with CheckToken set. The
 * constructor keeps the uid privately and GetPostBody sends it. ProcessData fills Res from a reply
 * with code 1 and data and logs deserialization errors.
 */
using System;
using System.Reflection;
using accelerlib.NetService.OPRespose;
namespace accelerlib.NetService
{

    public class NetGetUidStatus : OPNetBase
    {
        private string Uid { get; set; }

        public OPUidStatusRs? Res { get; private set; }

        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            try
            {
                // Any other code, or missing data, leaves Res as it was, which is null for a new
                // instance.
                if (res.Data != null && res.Code == 1)
                {
                    Res = SerializationHelper.ScriptDeserialize<OPUidStatusRs>(res.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            return new OPGetUserStatusPostBody(Uid);
        }
        public NetGetUidStatus(string uid) : base()
        {
            Uid = uid;
            Path = "/pcapi/user/phone/status";
            Method = RestSharp.Method.Post;
            CheckToken = true;
        }
    }
}
