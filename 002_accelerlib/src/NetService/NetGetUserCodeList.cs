/*
 * Fetches the user's cdkey list by POST with CheckToken set, without overriding GetPostBody. A
 * reply with code 1 and data is deserialized into CodeListRes; otherwise CodeListRes stays null.
 */
using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    
    public class NetGetUserCodeList : OPNetBase
    {
        public OPUserCodeListRes? CodeListRes { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                CodeListRes = SerializationHelper.ScriptDeserialize<OPUserCodeListRes>(res.Data.ToString());
            }
        }
        public NetGetUserCodeList() : base()
        {
           Path = "/pcapi/cdkey/get/list";
            Method = RestSharp.Method.Post;
            CheckToken = true;
        }
    }
    
}
