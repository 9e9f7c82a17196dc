/*
 * Requests details for several games in one POST to the batch detail path. The constructor stores
 * the id list, GetPostBody joins the ids into the request body, and ProcessData turns a reply with
 * code 1 and data into GamesRs, logging a deserialization error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    public class NetBatchGame : OPNetBase
    {
        protected List<string> GameIDs = new List<string>() ;
        public OPGameListRs? GamesRs { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    GamesRs = SerializationHelper.ScriptDeserialize<OPGameListRs>(res.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            var ids =new StringBuilder();
            // The ids are joined with commas and no trailing comma, e.g. ["a","b","c"] gives
            // "a,b,c"; an empty list gives an empty string.
            for (int i = 0; i < GameIDs.Count; i++)
            {
                ids.Append(GameIDs[i]);
                if (i < GameIDs.Count - 1)
                {
                    ids.Append(",");
                }
            }
            return new OPGetBatchGameBody(ids.ToString());
        }

        public NetBatchGame(List<string> gameids):base()
        {
            GameIDs = gameids;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/game/detail/batch";
        }
    }
}
