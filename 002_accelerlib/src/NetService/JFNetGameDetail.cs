/*
 * Requests the detail of one game by its ID. When the reply has code 1 and carries data, it parses
 * that data into a JFGameInfo. Newtonsoft JSON errors and other errors are logged separately, and
 * either one leaves GameInfo null. There is no parameterless constructor, so every instance
 * carries a game ID.
 */
using accelerlib.NetService.JFRespose;
using accelerlib.NetService.Model;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetGameDetail : OPNetBase
    {
        public string ID { get; private set; }
        public JFGameInfo GameInfo { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                try
                {
                    GameInfo = SerializationHelper.ScriptDeserialize<JFGameInfo>(res.Data.ToString());
                }
                catch (JsonException je)
                {
                    Log.Error(je, "get game detail json failed->" + je.Message);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "get game detail failed->" + ex.Message);
                }
            }
        }

        public override object GetPostBody()
        {
            return new
            {
                GameId = ID
            };
        }

        /// <summary>
        /// There is no explicit base() call here, but the base parameterless constructor still runs
        /// implicitly.
        /// </summary>
        public JFNetGameDetail(string game_id)
        {
            ID = game_id;
            Path = "/jifengpc/game/detail";
            Method = Method.Post;
        }
    }
}
