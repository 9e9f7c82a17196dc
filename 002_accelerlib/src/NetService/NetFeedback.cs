/*
 * Sends a user feedback report by POST to the feedback path, with CheckToken set. The constructor
 * stores the feedback type and text plus optional extra, contact, proxy IP, proxy port and log
 * path strings, each defaulting to empty. GetPostBody packs them into one body, and the class has
 * no ProcessData of its own.
 */
using System;
using Serilog;

using accelerlib.NetService.OPRespose;
namespace accelerlib.NetService
{
    public class NetFeedback : OPNetBase
    {
        protected Enum.GameFeedBackType Type { get; private set; }
        protected string Content { get; private set; }
        protected string ExtraInfo { get; private set; }
        protected string ContactInfo { get; private set; }

        protected string ProxyIP { get; private set; }
        protected string ProxyPort { get; private set; }
        protected string LogPath { get; private set; }
        public override object GetPostBody()
        {
            // The enum is cast to int, so the server receives the numeric value of the feedback
            // type.
            return new OPFeedBackBody((int)Type, Content, ExtraInfo, ContactInfo, ProxyIP, ProxyPort, LogPath);
        }
        public NetFeedback(Enum.GameFeedBackType type, string content, string extraInfo = "", string contactInfo = "", string proxyIp = "", string proxyPort = "", string logPath = "") : base()
        {
            Type = type;
            Content = content;
            ExtraInfo = extraInfo;
            ContactInfo = contactInfo;
            ProxyIP = proxyIp;
            ProxyPort = proxyPort;
            LogPath = logPath;
            Path = "/pcapi/game/feedback";
            Method = RestSharp.Method.Post;
            CheckToken = true;
        }
    }
}
