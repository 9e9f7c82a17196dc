/*
 * Posts a list of game IDs as one comma-joined string. When the reply has code 1 and carries data,
 * it parses that data into a JFGameListRs. The constructor fixes the ID list, the method and the
 * path, and GetPostBody builds the body from that list. ProcessData fills GamesRs and logs any
 * parse error instead of throwing it, which leaves GamesRs null.
 */
using accelerlib.NetService.JFRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetBatchGame : OPNetBase
    {
        public JFGameListRs GamesRs { get; private set; }
        protected override void ProcessData(OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    GamesRs = SerializationHelper.ScriptDeserialize<JFGameListRs>(res.Data.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            StringBuilder sbIDs = new StringBuilder();
            // Joins the IDs with commas and no trailing separator. For example, ["12","34","56"]
            // gives "12,34,56", and an empty list gives an empty string.
            for (int i = 0; i < GameIDs.Count; i++)
            {
                sbIDs.Append(GameIDs[i]);
                if (i < GameIDs.Count - 1)
                {
                    sbIDs.Append(",");
                }
            }

            return new
            {
                Ids = sbIDs.ToString()
            };
        }
        public JFNetBatchGame(List<string> gameids) : base()
        {
            // The list is stored by reference, so later changes the caller makes to it show up in
            // the body.
            GameIDs = gameids;
            Method = Method.Post;
            Path = "/jifengpc/game/list/ids";
        }


        /// <summary>
        /// The constructor replaces this empty list with its argument. A null argument makes
        /// GetPostBody throw when it reads Count.
        /// </summary>
        protected List<string> GameIDs = new List<string>();
    }
}
