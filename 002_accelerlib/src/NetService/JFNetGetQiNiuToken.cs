/*
 * Requests an upload token and, when the reply has code 1 and carries data, parses it into a
 * QiNiuTokenInfo. Parse errors are logged and leave QiNiuToken null. There is no body override, so
 * the base class's body is used.
 */
using accelerlib.NetService.Model;
using accelerlib.OPRespose.Model;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Reflection;
namespace accelerlib.NetService
{
    /// <summary>
    /// 获取七牛云token
    /// </summary>
    public class JFNetGetQiNiuToken : OPNetBase
    {
        public QiNiuTokenInfo QiNiuToken { get; private set; }
        protected override void ProcessData(OPNetResposeBase content)
        {
            try
            {
                // This checks the code before Data, the reverse of most of the other requests,
                // with the same outcome.
                if (content.Code == 1 && content.Data != null)
                {
                    QiNiuToken = SerializationHelper.ScriptDeserialize<QiNiuTokenInfo>(content.Data.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        public JFNetGetQiNiuToken() : base()
        {
            Method = RestSharp.Method.Post;
            Path = "/app/jfuploadtoken";
        }
    }
}
