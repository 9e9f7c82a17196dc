/*
 * Requests an upload token by POST to the upload-token path without overriding GetPostBody.
 * ProcessData stores the deserialized token in QiNiuToken when the reply has code 1 and data.
 */
using System;

using accelerlib.NetService.Model;

namespace accelerlib.NetService
{
    public class NetGetQiNiuToken : OPNetBase
    {
        public QiNiuTokenInfo? QiNiuToken { get; private set; }

        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase? content)
        {
            try
            {
                // A null content throws on the Code read; the exception is caught and logged
                // below, leaving QiNiuToken unset.
                if (content.Code == 1 && content.Data != null)
                {
                    QiNiuToken = SerializationHelper.ScriptDeserialize<QiNiuTokenInfo>(content.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        public NetGetQiNiuToken() : base()
        {
            Method = RestSharp.Method.Post;
            Path = "/pcapi/game/getuptoken";
        }
    }
}
