/*
 * Fetches notices filtered by a VIP flag and a notice type, adding OS version text to the body.
 * When the reply has code 1 and carries data, it is parsed into an OPNoticeRes. Type has a public
 * setter, so it can be changed after construction and before the body is built. IsVip cannot be
 * changed.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.OPRespose;
using Serilog;
using System;
using accelerlib.OPRespose.Model;
using accelerlib.NetService.Model;

namespace accelerlib.NetService
{
    public class JFNetNoticeList : OPNetBase
    {
        public int IsVip { get; private set; }
        public OPNoticeRes Notices { get; private set; }
        public NoticeType Type { get; set; }
        protected override void ProcessData(OPNetResposeBase content)
        {
            try
            {
                if (content.Code == 1 && content.Data != null)
                {
                    Notices = SerializationHelper.ScriptDeserialize<OPNoticeRes>(content.Data.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            return new
            {
                IsVip = IsVip,
                Type = (int)Type,
                SystemInfo = OSHelper.GetOSVersionAndCaption()
            };
        }

        /// <summary>
        /// With no type argument, NoticeType.Top is used, and it is sent as its int value.
        /// </summary>
        public JFNetNoticeList(int isvip, NoticeType type = NoticeType.Top) : base()
        {
            Type = type;
            IsVip = isvip;
            Method = RestSharp.Method.Post;
            Path = "/jifengpc/notice/list";
            CheckToken = false;
        }
    }
}
