/*
 * Asks for proxy nodes for a game in an area. When the reply has code 1 and carries data, it
 * parses them into an OPGetNodesRes. The body includes StoreProxyId only when a node ID was given,
 * so the field is left out rather than sent empty. ProcessData has no try/catch, so a parse error
 * is not caught here.
 */
using accelerlib.NetService.OPRespose;
using accelerlib.NetService.JFRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetGetGameNode : OPNetBase
    {
        public string GameID { get; private set; }
        public string Area { get; private set; }
        public string StoreProxyId { get; private set; }
        public OPGetNodesRes NodesRes { get; private set; }
        protected override void ProcessData(OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                NodesRes = SerializationHelper.ScriptDeserialize<OPGetNodesRes>(res.Data.ToString());
            }
        }

        public override object GetPostBody()
        {
            // A whitespace-only ID also counts as absent; for example, " " gives the two-field
            // body.
            if (string.IsNullOrWhiteSpace(StoreProxyId))
            {
                return new
                {
                    GameId = GameID,
                    Area = Area
                };
            }
            else
            {
                return new
                {
                    GameId = GameID,
                    Area = Area,
                    StoreProxyId = StoreProxyId
                };
            }

        }

        /// <summary>
        /// node_id defaults to empty, which selects the two-field body.
        /// </summary>
        public JFNetGetGameNode(string gameid, string area, string node_id = "") : base()
        {
            GameID = gameid;
            Area = area;
            StoreProxyId = node_id;
            Method = Method.Post;
            Path = "/proxy/jfpc-proxys";
            CheckToken = true;
        }
    }
}
