/*
 * Fetches one page of a game list tab. The tab type given to the constructor decides the path:
 * free, new, down, inland or platform, with hot as the fallback. It also decides the body shape in
 * GetPostBody: the platform tab sends the platform string along with page and page size, and every
 * other tab sends only page and page size. ProcessData stores a reply with code 1 and data in
 * GamesRs and logs deserialization errors.
 */
using System;
using System.Reflection;
using Serilog;

using accelerlib.NetService.OPRespose;
using accelerlib.NetService.Enum;

namespace accelerlib.NetService
{
    public class NetGeGameTabDetail : OPNetBase
    {
        public int PageSize { get; private set; } = 10;
        public int Page { get; private set; } = 0;        
        public string Platform { get; private set; }
        public OPGameListRs? GamesRs { get; private set; }
        public GameTabType TabType { get; private set; }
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
            // Platform is sent only for platform_game; for any other tab a platform passed to the
            // constructor is ignored.
            switch (TabType)
            {
                case GameTabType.platform_game:
                    return new OPGetGameTabPlatformDetailBody(Page, PageSize, Platform);
                default:
                    return new OPGetGameTabDetailBody(Page, PageSize);
            }
        }
        public NetGeGameTabDetail(GameTabType gameTab = GameTabType.hot_game, int page = 0, int pagesize = 10, string platform = "") : base()
        {
            Page = page;
            PageSize = pagesize;
            TabType = gameTab;
            Platform= platform;
            // Any tab value not listed here, hot_game included, maps to the hot list path, e.g. a
            // call with no arguments requests /pcapi/game/list/hot.
            switch (gameTab)
            {
                case GameTabType.free_game:
                    Path = "/pcapi/game/list/free";
                    break;
                case GameTabType.new_game:
                    Path = "/pcapi/game/list/new";
                    break;
                case GameTabType.down_game:
                    Path = "/pcapi/game/list/down";
                    break;
                case GameTabType.inland_game:
                    Path = "/pcapi/game/list/inland";
                    break;
                case GameTabType.platform_game:
                    Path = "/pcapi/game/list/platform";
                    break;
                default:
                    Path = "/pcapi/game/list/hot";
                    break;
            };
            Method = RestSharp.Method.Post;
        }
    }
}
