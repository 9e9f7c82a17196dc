/*
 * Posts a feedback report: the feedback type as its integer value, the content, and optional
 * extra, contact, proxy and log-path strings. The constructor sets every value and nothing can
 * change them afterwards. GetPostBody only copies them into an anonymous body object. No response
 * data is parsed here.
 */
using accelerlib.NetService.Enum;
using RestSharp;
using System;

namespace accelerlib.NetService
{
    public class JFNetFeedback : OPNetBase
    {
        protected GameFeedBackType Type { get; private set; }
        protected string Content { get; private set; }
        protected string ExtraInfo { get; private set; }
        protected string ContactInfo { get; private set; }
        protected string ProxyIP { get; private set; }
        protected string ProxyPort { get; private set; }
        protected string LogPath { get; private set; }

        public override object GetPostBody()
        {
            // Type goes out as the enum's underlying int, not its name.
            return new
            {
                Type = (int)Type,
                Content = Content,
                ExtraInfo = ExtraInfo,
                ContactInfo = ContactInfo,
                ProxyIP = ProxyIP,
                ProxyPort = ProxyPort,
                LogPath = LogPath
            };
        }

        /// <summary>
        /// The optional arguments default to empty strings, so unset fields hold "" rather than
        /// null.
        /// </summary>
        public JFNetFeedback(GameFeedBackType type, string content, string extraInfo = "", string contactInfo = "", string proxyIp = "", string proxyPort = "", string logPath = "") : base()
        {
            Type = type;
            Content = content;
            ExtraInfo = extraInfo;
            ContactInfo = contactInfo;
            ProxyIP = proxyIp;
            ProxyPort = proxyPort;
            LogPath = logPath;

            Path = "/jifengpc/feedback";
            Method = Method.Post;
            CheckToken = true;
        }
    }
}
