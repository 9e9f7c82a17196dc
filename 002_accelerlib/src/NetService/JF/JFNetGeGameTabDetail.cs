/*
 * Builds a POST request for one paged game-list tab and keeps the parsed reply. The constructor
 * fixes everything up front: the tab picks the endpoint Path, while page, size and platform are
 * stored for GetPostBody. The ProcessData override turns a successful base response into a
 * JFGameListRs in GamesRs. The properties have private setters, so a new instance is needed for
 * each tab or page.
 */
using accelerlib.NetService.Enum;
using accelerlib.NetService.JFRespose;
using accelerlib.OPRespose.Model;
using RestSharp;
using Serilog;
using System;
using System.Reflection;

namespace accelerlib.NetService.JF
{
    public class JFNetGeGameTabDetail : OPNetBase
    {
        public string Platform { get;private set; }
        public JFGameListRs GamesRs { get; private set; }
        public int PageSize { get;private set; } = 10;
        public int Page { get; private set; } = 0;
        public GameTabType TabType { get; private set; }
        /// <summary>
        /// Any tab without its own case, hot_game included, falls to the hot-list path. Example:
        /// (GameTabType.platform_game, 2, 20, "x") gives Path ".../list/platform" and a body of
        /// {page=2, size=20, platform="x"}.
        /// </summary>
        public JFNetGeGameTabDetail(GameTabType gameTab = GameTabType.hot_game,int page = 0, int pagesize = 10,string platform = "")
        {
            Page = page;
            PageSize = pagesize;
            TabType = gameTab;
            Platform = platform;
            switch (gameTab)
            {
                case GameTabType.free_game:
                    this.Path = "/jifengpc/game/list/free";
                    break;
                case GameTabType.new_game:
                    this.Path = "/jifengpc/game/list/new";
                    break;
                case GameTabType.down_game:
                    this.Path = "/jifengpc/game/list/app";
                    break;
                case GameTabType.inland_game:
                    this.Path = "/jifengpc/game/list/inland";
                    break;
                case GameTabType.platform_game:
                    this.Path = "/jifengpc/game/list/platform";
                    break;

                default:
                    this.Path = "/jifengpc/game/list/hot";
                    break;
            }
            this.Method = Method.Post;
        }

        /// <summary>
        /// Parses only when Code is 1 and Data is non-null; otherwise GamesRs keeps its prior
        /// value, null on a fresh instance. A parse exception is logged under this method's name
        /// and not rethrown, so callers must null-check GamesRs.
        /// </summary>
        protected override void ProcessData(OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    this.GamesRs = SerializationHelper.ScriptDeserialize<JFGameListRs>(res.Data.ToString());


                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Only platform_game sends the platform field; every other tab sends page and size alone,
        /// even if a platform was passed.
        /// </summary>
        public override object GetPostBody()
        {
            switch (TabType)
            {
                case GameTabType.platform_game:
                    return new 
                    {
                        page = Page,
                        size = PageSize,
                        platform = Platform
                    };

                default:
                    return new
                    {
                        page = Page,
                        size = PageSize,
                    };
            }

        }
    }
}
