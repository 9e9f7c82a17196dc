/*
 * Fetches one game's details: the constructor keeps the game id and sets a POST to the detail
 * path, GetPostBody sends that id, and ProcessData fills GameInfo only when the reply has code 1
 * and data.
 */
namespace accelerlib.NetService
{
    public class NetGameDetail : OPNetBase
    {
        public string ID { get; private set; }
        public Model.OPGameInfo GameInfo { get; private set; }

        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            // There is no try/catch here, so a deserialization exception leaves this method.
            if (res.Data != null && res.Code == 1)
            {
                GameInfo = SerializationHelper.ScriptDeserialize<Model.OPGameInfo>(res.Data.ToString());
            }
        }
        public override object GetPostBody()
        {
            return new OPGetGameDetailBody(ID);
        }
        public NetGameDetail(string game_id) : base()
        {
            ID = game_id;
            Path = "/pcapi/game/detail";
            Method = RestSharp.Method.Post;
        }

    }
}
