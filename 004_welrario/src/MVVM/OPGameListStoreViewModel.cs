/*
 * Keeps one paged game list per store tab (hot, new, free, down, inland) and per storefront
 * platform, and fetches further pages of 100 games into them. GetGames resolves the target list
 * through GetGameListTypeEntity, reads its page number through GetCurentPage, fires
 * NetGeGameTabDetail and appends the results. Each list's CurrentPage and IsNext persist between
 * calls. A caller can ask for the next page only while IsNext is still true. A call with current
 * false sets IsNext back to true but clears nothing, so it also asks for the page after those
 * already held.
 */
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using accelerlib.NetService.OPRespose;
using welrario.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static accelerlib.WPFUIHelper;

namespace welrario.MVVM
{
    public class OPGameListStoreViewModel
    {
        /// <summary>
        /// Mirrors GetGameListTypeEntity, except that an unrecognised or empty platform falls back
        /// to OtherGames' page number here. The platform is lower-cased first, so "Steam" and
        /// "steam" both give SteamGames.CurrentPage.
        /// </summary>
        private int GetCurentPage(GameTabType type,string platform="")
        {
            return type switch
            {
                GameTabType.HOT => HotGames.CurrentPage,
                GameTabType.NEW => NewGames.CurrentPage,
                GameTabType.FREE => FreeGames.CurrentPage,
                GameTabType.DOWN => DownGames.CurrentPage,
                GameTabType.INLAND => InlandGames.CurrentPage,
                _ =>  platform.ToLower() switch {
                    "blizzard"=> BlizzardGames.CurrentPage,
                    "epic"=> EpicGames.CurrentPage,
                    "ubisoft"=> Ubisoft.CurrentPage,
                    "nexon"=> NexonGames.CurrentPage,
                    "origin"=> OriginGames.CurrentPage,
                    "rockstar"=> Rockstar.CurrentPage,
                    "microsoft"=> MicrosoftGames.CurrentPage,
                    "steam"=> SteamGames.CurrentPage,
                    _=> OtherGames.CurrentPage
                },
            };
        }

        /// <summary>
        /// For a non-tab type with a platform key outside the listed ones, including "", this
        /// returns a new GameListEntity that no property holds. Anything added to it is lost once
        /// the caller drops it.
        /// </summary>
        public GameListEntity GetGameListTypeEntity(GameTabType type, string platform = "")
        {
            return type switch
            {
                GameTabType.HOT => HotGames,
                GameTabType.NEW => NewGames,
                GameTabType.FREE=> FreeGames,
                GameTabType.DOWN => DownGames,
                GameTabType.INLAND => InlandGames,
                _ => platform.ToLower() switch
                {
                    "steam" => SteamGames, 
                    "blizzard" => BlizzardGames,
                    "epic" => EpicGames,
                    "ubisoft" => Ubisoft,
                    "nexon" => NexonGames,
                    "origin" => OriginGames,
                    "rockstar" => Rockstar,
                    "microsoft" => MicrosoftGames,
                    "other" => OtherGames,
                    _=> new GameListEntity()
                },
            };
        }
        /// <summary>
        /// Loads one page into the chosen list. With current false it is a fresh load that
        /// re-enables paging. With current true it is a scroll-driven "load more" that stops once
        /// the server has returned an empty page.
        /// </summary>
        public void GetGames(GameTabType type, string platform = "",bool current=false)
        {

            var gameTypeEntity = GetGameListTypeEntity( type, platform);

            // Resets the end-of-list flag so a fresh load always makes a request, even after an
            // earlier empty page.
            if (!current)
                gameTypeEntity.IsNext = true;

            if (current && !gameTypeEntity.IsNext) 
                return;

            // The page size is fixed at 100. The page number is the list's own counter, so it
            // advances only after a non-empty response.
            var net = new NetGeGameTabDetail(type, GetCurentPage(type, platform), 100, platform);
            net.Fire();
            // A failed or missing response, or one without a games list, leaves the page and
            // IsNext unchanged, so the next call retries the same page.
            if ((net.CurrentRespose?.IsSuccessful??false) && net.GamesRs?.Games != null)
            {
                // A successful empty list marks the end of paging. CurrentPage stays put, and
                // later current=true calls return at the IsNext check without any request.
                if (net.GamesRs?.Games?.Any()==false)
                {
                    gameTypeEntity.IsNext = false;
                    return;
                }
                var games = net.GamesRs.Games;
                // Results are appended and never replaced, so the list grows page by page. For
                // example, two successful loads add up to 200 games and advance CurrentPage by
                // two.
                gameTypeEntity.OPGameInfoSource.AddRange(games);
                gameTypeEntity.CurrentPage++;
            }

        }



        /// <summary>
        /// Each list lives for the lifetime of this view model, so its loaded games and paging
        /// state survive switching tabs.
        /// </summary>
        public GameListEntity HotGames { get; private set;  } = new GameListEntity();
        public GameListEntity FreeGames { get; private set;  } = new GameListEntity();
        public GameListEntity NewGames { get; private set;  } = new GameListEntity();
        public GameListEntity DownGames { get; private set;  } = new GameListEntity();
        public GameListEntity InlandGames { get; private set;  } = new GameListEntity();
        public GameListEntity SteamGames { get; private set;  } = new GameListEntity();
        public GameListEntity BlizzardGames { get; private set;  } = new GameListEntity();
        public GameListEntity EpicGames { get; private set;  } = new GameListEntity();
        public GameListEntity MicrosoftGames { get; private set;  } = new GameListEntity();
        public GameListEntity NexonGames { get; private set;  } = new GameListEntity();
        public GameListEntity OriginGames { get; private set;  } = new GameListEntity();
        public GameListEntity Rockstar { get; private set;  } = new GameListEntity();
        public GameListEntity Ubisoft { get; private set;  } = new GameListEntity();
        public GameListEntity OtherGames { get; private set;  } = new GameListEntity();

    }
}
