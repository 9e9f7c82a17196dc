/*
 * Fetches the user's messages with a GET request, passing msgId through GetParameters. The URL is
 * built from JFMessageHost rather than from host and Path. When the reply has code 1 and carries
 * data, it is parsed into an OPUserMessageListRes. Parse errors are logged and leave Megs null.
 */
using accelerlib.NetService.OPRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetUserMessageList : OPNetBase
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
            catch (Exception ex)
            {
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Ignores host and Path and always returns the message list URL on JFMessageHost.
        /// </summary>
        public override string GetFullPath(string host = "")
        {
            // A host that ends in '/' is trimmed first, so there is no double slash before
            // message/list.
            return JFMessageHost.TrimEnd('/') + "/message/list";
        }

        public override Dictionary<string, string> GetParameters()
        {
            // A null msgid is stored as a null dictionary value.
            return new Dictionary<string, string>()
            { { "msgId",MsgID } };
        }

        public JFNetUserMessageList( string msgid) : base()
        {
            MsgID = msgid;
            Method = Method.Get;
            // Path is set, but GetFullPath does not read it.
            Path = "/pcapi/message/list";
        }
    }
}
