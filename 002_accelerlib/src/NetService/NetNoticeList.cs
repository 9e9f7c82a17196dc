/*
 * Fetches notices by POST to the notice list path without the token check. The constructor stores
 * the vip flag and the notice type, which defaults to Top. Type stays publicly settable, and
 * GetPostBody reads it at send time along with the OS version and caption. ProcessData stores a
 * reply with code 1 and data in Notices and logs errors, a null content included.
 */
using System;
using System.Reflection;

using accelerlib.NetService.OPRespose;
using accelerlib.NetService.Enum;

namespace accelerlib.NetService
{
    public class NetNoticeList : OPNetBase
    {
        public int IsVip { get; private set; }
        public OPNoticeRes Notices { get; private set; }
        public NoticeType Type { get; set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase? content)
        {
            try
            {
                if (content.Code == 1 && content.Data != null)
                {
                    Notices = SerializationHelper.ScriptDeserialize<OPNoticeRes>(content.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        public override object GetPostBody()
        {
            return new OPNoticeListBody(IsVip, (int)Type, OSHelper.GetOSVersionAndCaption());
        }
        public NetNoticeList(int isvip, NoticeType type = NoticeType.Top) : base()
        {
            Type = type;
            IsVip = isvip;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/notice/list";
            CheckToken = false;
        }
    }
}
