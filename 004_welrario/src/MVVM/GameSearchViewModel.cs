/*
 * Drives the game search results page. It fetches search results page by page into SearchGames,
 * rebuilds a deduplicated bindable collection after each fetch, and reports page views, searches
 * and item exposures to the operation log. SearchGameList either starts a fresh search from page 0
 * or, when the scroll handler reaches the bottom of the list, appends the next page.
 * LoadGameStatus is set during a fetch, and the scroll handler checks it so scrolling never starts
 * a second fetch while one is running. GameExposeSource collects items seen while the page is
 * shown: loading the page clears it, and unloading posts one exposure event per item and then
 * clears it.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using welrario.Model.Enum;
using welrario.OPWIN;
using welrario.UI.Converter;
using welrario.UI.ListBox;
using welrario.UI.UIExtsion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class GameSearchViewModel : ObservableObject
    {
        private bool _LoadGameStatus;
        private bool _NotFoundGames;
        public ConcurrentObservableCollection<OPGameInfo>? OPGameInfoSource
        {
            get { return _OPGameInfoSource; }
            set
            {
                SetProperty(ref _OPGameInfoSource, value);
            }
        }
        public bool LoadGameStatus
        {
            get { return _LoadGameStatus; }
            set { SetProperty(ref _LoadGameStatus, value); }
        }
        public bool NotFoundGame
        {
            get { return _NotFoundGames; }
            set { SetProperty(ref _NotFoundGames, value); }
        }

        public ICommand GoBackPageCommand { get; set; }
        public ICommand GoGameSearchPageCommand { get; set; }
        public ICommand GameListScrollChangedCommand { get; set; }
        public ICommand OPPageLoadedCommand { get; set; }
        public ICommand OPPageUnLoadedCommand { get; set; }
        /// <summary>
        /// Holds the paging state (CurrentPage, IsNext) and the raw accumulated results.
        /// OPGameInfoSource is the filtered copy built from it after each fetch.
        /// </summary>
        public GameListEntity SearchGames { get; private set; } = new();
        private ConcurrentObservableCollection<OPGameInfo>? _OPGameInfoSource = new();
        private List<BIContentExpose> GameExposeSource = new List<BIContentExpose>();


        public GameSearchViewModel()
        {
            GoBackPageCommand = new RelayCommand(GoBackPage);
            GoGameSearchPageCommand = new RelayCommand(GoGameSearchPage);
            GameListScrollChangedCommand = new RelayCommand<ScrollChangedEventArgs>(GameListScrollChanged);
            OPPageLoadedCommand = new RelayCommand(OPPageLoaded);
            OPPageUnLoadedCommand = new RelayCommand(OPPageUnloaded);
        }
        private void OPPageLoaded()
        {
            // The referring page is the last entry of the main page's history, so a page must
            // already be recorded there when this page loads.
            var front = ViewModelLocator.UserMainPageVM.HistoryPage.Last();
            PageViewEvent pageViewEvent = new PageViewEvent(new BIExposeInfo { current_page = BIAppPage.PG_GAME_SEARCH, front_page = BusinessObjectConverters.GetBIPage(front) });
            OPLogHelper.PostOpLog(pageViewEvent, ViewModelLocator.UserInfoVM?.UserInfo);
            GameExposeSource.Clear();
        }
        private void OPPageUnloaded()
        {
            var events = new List<VoEvent>();
            // Builds one ContentExpose per collected item and posts them all in a single batch.
            GameExposeSource.ForEach(item =>
            {
                events.Add(new ContentExpose(item));
            });
            OPLogHelper.PostOpLogs(events, ViewModelLocator.UserInfoVM?.UserInfo);
            GameExposeSource.Clear();
        }
        /// <summary>
        /// Empties only the bound collection. SearchGames keeps its items and paging, so a later
        /// paged fetch rebuilds the view from the old items plus the new page.
        /// </summary>
        public void Clear()
        {
            LoadGameStatus = false;
            OPGameInfoSource?.Clear();
        }

        private void GoGameSearchPage()
        {
            WindowManagementHelper.WinShow<GameFeedbackWindow>(WindowsResources.GameSearch, WindowsResources.AccelerMain, true);
        }
        private void GoBackPage()
        {
            ViewModelLocator.MainVM.GameSearchPageGoBack();
        }
        private void GameListScrollChanged(ScrollChangedEventArgs e)
        {
            // Scroll events keep firing while the user sits at the bottom, so this guard stops
            // overlapping requests.
            if (LoadGameStatus)
                return;
            var sv = e.Source as ScrollViewer;
            // Equal values mean the list is scrolled to the bottom. A list too short to scroll has
            // both values at 0 and also counts as at the bottom.
            if (sv?.VerticalOffset == sv?.ScrollableHeight)
            {
                // Once a paged fetch returns an empty page, IsNext stays false until a fresh
                // search. Returning here also skips the exposure check below.
                if (!SearchGames.IsNext)
                    return;
                SearchGameList(ViewModelLocator.MainVM.CurrentSearchText, true);
            }
            // Records the items currently visible into GameExposeSource on every scroll event that
            // gets this far.
            BusinessObjectConverters.CheckItemsVisibility(sv.GetParentObject<CustomListBox>(), GameExposeSource, BIExposureSite.搜索.GetDescription(),BIAppPage.PG_GAME_SEARCH);
        }


        public async void SearchGameList(string word, bool current = false)
        {
            if (!current)
            {
                SearchGames.CurrentPage = 0;
                SearchGames.IsNext = true;
            }

            LoadGameStatus = true;
            try
            {
                await Task.Run(() =>
                {
                    // Asks for page CurrentPage of the results for word.
                    NetGameSearch netGameSearch = new NetGameSearch(word, SearchGames.CurrentPage, 100);
                    netGameSearch.Fire();
                    if (netGameSearch.CurrentRespose.IsSuccessful)
                    {
                        if (netGameSearch.GamesRs?.Games?.Any() ?? false)
                        {
                            List<OPGameInfo> list = netGameSearch.GamesRs.Games;
                            // A fresh search replaces the old results only once new ones arrive,
                            // and logs the search with the result count.
                            if (!current)
                            {
                                OPLogHelper.PostOpLog(new Research(word, true, false,  "", list.Count .ToString()), ViewModelLocator.UserInfoVM?.UserInfo);
                                SearchGames.OPGameInfoSource.Clear();
                                SearchGames.CurrentPage = 0;
                            }
                            SearchGames.OPGameInfoSource.AddRange(list);
                            // CurrentPage advances only after a non-empty page. For example, a
                            // fresh search fills page 0 and leaves CurrentPage at 1, so the next
                            // bottom scroll asks for page 1.
                            SearchGames.CurrentPage++;
                            return;
                        }
                        // An empty page on a fresh search clears the results and logs a no-result
                        // search. On a paged fetch it stops further paging.
                        if (!current)
                        {
                            SearchGames.OPGameInfoSource.Clear();
                            SearchGames.CurrentPage = 0;
                            OPLogHelper.PostOpLog(new Research(word, true, true,  "无结果", "0"), ViewModelLocator.UserInfoVM?.UserInfo);
                        }
                        else
                        {
                            SearchGames.IsNext = false;
                        }
                        return;
                    }
                    // A failed request is logged and leaves both the list and the paging
                    // unchanged, so the next bottom scroll asks for the same page again.
                    OPLogHelper.PostOpLog(new Research(word, false, true,  "请求失败", "0"), ViewModelLocator.UserInfoVM?.UserInfo);
                });
                // Runs after every fetch, including failed ones. Null entries are dropped and
                // duplicate IDs keep their first occurrence, so IDs 5, 7, 5 become 5, 7. Assigning
                // a new collection raises a single property change.
                List<OPGameInfo>? games = SearchGames.OPGameInfoSource.ToList();
                games.RemoveAll(x => x is null);
                OPGameInfoSource = new ConcurrentObservableCollection<OPGameInfo>(games.DistinctBy(x => x?.ID));
                NotFoundGame = OPGameInfoSource.Count == 0;
            }
            catch
            {

            }
            // Reached even when an exception was swallowed above, so scrolling can start fetches
            // again.
            LoadGameStatus = false;

        }
    }

}
