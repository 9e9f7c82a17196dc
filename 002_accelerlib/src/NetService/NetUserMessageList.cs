/*
 * Fetches the message list for a given message id. The constructor sets a GET and a Path, but
 * requests target MessageHost, with msgId as the only query parameter. ProcessData parses a code-1
 * reply into Megs and logs any error rather than throwing it.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.OPRespose;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reflection;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class NetUserMessageList : OPNetBase
    {
        protected string MsgID { get; private set; }

        public OPUserMessageListRes Megs { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    Megs = SerializationHelper.ScriptDeserialize<OPUserMessageListRes>(res.Data.ToString());
                }
            }
            catch (Exception e)
            {
                // Logged under the method name; Megs keeps its previous value.
                Log.Logger.Error(e, MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// The URL is fixed to MessageHost, so the host argument and Path are not used to build it.
        /// </summary>
        public override string GetFullPath(string host = "")
        {
            // Trailing slashes are trimmed so the join has a single slash: a host ending in "x/"
            // or "x//" both give "x/message/list".
            return MessageHost.TrimEnd('/') + "/message/list";
        }
        public override Dictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string>
            {
                { "msgId", MsgID }
            };
        }

        public NetUserMessageList(string msgid)
        {
            MsgID = msgid;
            Method = Method.Get;
            Path = "/pcapi/message/list";
        }
    }
}
