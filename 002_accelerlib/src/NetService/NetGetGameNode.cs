/*
 * Asks the server for the proxy nodes of a game area by POST, with CheckToken set. The constructor
 * stores the game id, the area and an optional node id. GetPostBody adds that node id only when it
 * is not blank. ProcessData puts a reply with code 1 and data into NodesRes.
 */
using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    public class NetGetGameNode : OPNetBase
    {
        public string GameID { get; private set; }
        public string Area { get; private set; }

        public string StoreProxyId { get; private set; }

        public OPGetNodesRes NodesRes { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                NodesRes = SerializationHelper.ScriptDeserialize<OPGetNodesRes>(res.Data.ToString());
            }
        }
        public override object GetPostBody()
        {
            // A null, empty or whitespace node id, e.g. the default "", selects the body with only
            // game id and area.
            if (string.IsNullOrWhiteSpace(StoreProxyId))
            {
                return new OPGetGameNodeBody(GameID, Area);
            }
            else
            {
                return new OPGetGameNodeBodyEx(GameID, Area, StoreProxyId);
            }
        }
        public NetGetGameNode(string gameid, string area, string node_id = "") : base()
        {
            GameID = gameid;
            Area = area;
            StoreProxyId = node_id;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/proxy/game-area-proxys";
            CheckToken = true;
        }
    }
}
