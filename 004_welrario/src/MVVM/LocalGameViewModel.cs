/*
 * Backs the page of locally installed games: it keeps a list of games, splits it into pages for
 * display, and posts analytics events as the user views, scrolls, scans and accelerates. The saved
 * list is read from the settings store under "gamelist". It is refreshed from the server with
 * NetBatchGame and extended by scans. A scan sends launcher game IDs and desktop shortcut names to
 * NetLocalGameSearch and merges in the games it returns. After each change the list is saved
 * without its "-1" placeholder entry and Paging rebuilds LocalPageSource on the UI dispatcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using accelerlib.Extension;
using welrario.Model;
using welrario.Model.Enum;
using welrario.UI.Command;
using welrario.UI.Converter;
using welrario.UI.CustomControl;
using welrario.UI.ListBox;
using RestSharp;
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog;

using accelerlib.OpLog.Model;
using welrario.OPWIN;
using Serilog;
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;


using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using accelerlib.GameLib;
using accelerlib.GameLib.Core;
using accelerlib.Comparer;

namespace welrario.MVVM;

/// <summary>
/// Marked Windows-only because the class reads the desktop shortcut folders and works with WPF
/// controls and event args.
/// </summary>
[SupportedOSPlatform("windows")]
public class LocalGameViewModel : ObservableObject
{
    /// <summary>
    /// Backing list of shown games. After construction it normally ends with a placeholder whose ID
    /// is "-1"; saving, exposure and scan merging all skip or strip that entry.
    /// </summary>
    private ObservableCollection<OPGameInfo> _LocalGameInfoSource = new();

    /// <summary>
    /// Rebuilt as a whole by Paging; each LocalPageMode wraps the slice of games for one page.
    /// </summary>
    private ObservableCollection<LocalPageMode> _LocalPageSource = new();

    /// <summary>
    /// Index into LocalPageSource of the visible page; PageUp and PageDown keep it between 0 and
    /// the last page.
    /// </summary>
    private int _TabPageIndex;

    /// <summary>
    /// Exposure buffer: scroll checks add to it, it is flushed as ContentExpose events when the
    /// library page unloads, and it is emptied when that page loads.
    /// </summary>
    private List<BIContentExpose> GameExposeSource = new();

    /// <summary>
    /// Set only when a scan asks for the animation, and cleared after the background search
    /// returns.
    /// </summary>
    private bool _IsScanLocalGaming;

    /// <summary>
    /// Per-game settings read from the "local_game" key; replaced on each load and amended through
    /// SetLocalGameConfig.
    /// </summary>
    public List<LocalGameInfo> LocalGameConfig { get; private set; } = new();

    /// <summary>
    /// Lets WinLoadedCommand post a launch page-view event once, and card exposures on every later
    /// load.
    /// </summary>
    private bool FirstIntoPage { get; set; } = true;

    public ObservableCollection<OPGameInfo> LocalGameInfoSource
    {
        get => _LocalGameInfoSource;
        // The code often assigns a whole new collection here; SetProperty then raises the change
        // notification because the reference differs.
        set => SetProperty(ref _LocalGameInfoSource, value);
    }

    public ObservableCollection<LocalPageMode> LocalPageSource
    {
        get => _LocalPageSource;
        set => SetProperty(ref _LocalPageSource, value);
    }

    public RelayCommand<object> PageUpCommand { get; set; }

    public RelayCommand<object> PageDownCommand { get; set; }

    public RelayCommand<SelectionChangedEventArgs> SelectedCommand { get; set; }
    public RelayCommand<MouseWheelEventArgs> MouseWheelCommand { get; set; }


    public RelayCommand<OPGameInfo> DeleteLocalGameInfoCommand { get; set; }

    public RelayCommand<object> SelectNodeCommand { get; set; }


    public RelayCommand JumpGameListPageCommand { get; set; }

    public RelayCommand ScanLocalGameCommand { get; set; }

    public RelayCommand JumpGameLibraryPageCommand { get; set; }

    public int TabPageIndex
    {
        get => _TabPageIndex;
        set => SetProperty(ref _TabPageIndex, value);
    }

    public ICommand OPPageUserLibLoadedCommand { get; set; }
    public ICommand OPPageUserLibUnLoadedCommand { get; set; }
    public ICommand GameListScrollChangedCommand { get; set; }
    public ICommand WinLoadedCommand { get; set; }

    public bool IsScanLocalGaming
    {
        get => _IsScanLocalGaming;
        set => SetProperty(ref _IsScanLocalGaming, value);
    }

    public LocalGameViewModel()
    {
        PageUpCommand = new RelayCommand<object>(PageUp);
        PageDownCommand = new RelayCommand<object>(PageDown);
        SelectedCommand = new RelayCommand<SelectionChangedEventArgs>(TabSelected);
        MouseWheelCommand = new RelayCommand<MouseWheelEventArgs>(MouseWheel);

        JumpGameListPageCommand = new RelayCommand(JumpGameListPage);

        // Assigns the shared static accelerate command to this instance's handler, replacing any
        // earlier assignment, so card buttons bound to it elsewhere run AddLocalGameInfo.
        CustomCommands.AddGameChengedCommand = new RelayCommand<object>(AddLocalGameInfo);

        DeleteLocalGameInfoCommand = new RelayCommand<OPGameInfo>(DeleteLocalGameInfo);


        SelectNodeCommand = new RelayCommand<object>(SelectNode);

        JumpGameLibraryPageCommand = new RelayCommand(JumpGameLibraryPage);

        ScanLocalGameCommand = new RelayCommand(ManualScanLocalGame);

        OPPageUserLibLoadedCommand = new RelayCommand(OPPageUserLibLoaded);

        OPPageUserLibUnLoadedCommand = new RelayCommand(OPPageUserLibUnLoaded);

        GameListScrollChangedCommand = new RelayCommand<ScrollChangedEventArgs>(GameListScrollChanged);

        // First load reports the installed-games page as entered from launch; later loads only
        // re-expose the cards on the current page.
        WinLoadedCommand = new RelayCommand(() =>
        {
            if (FirstIntoPage)
            {
                FirstIntoPage = false;
                //埋点代码 -- 我的游戏 曝光
                var page = ViewModelLocator.UserMainPageVM.HistoryPage.Last();
                var pageViewEvent = new PageViewEvent(new()
                {
                    current_page = BIAppPage.LOCAL_INSTALLED_GAME_PAGE,
                    enter_way = BIPageEnterWay.FROM_LAUNCH,
                    front_page = BusinessObjectConverters.GetBIPage(page)
                });
                OPLogHelper.PostOpLog(pageViewEvent, ViewModelLocator.UserInfoVM?.UserInfo);
            }
            else
            {
                CardExposure();
            }
        });
        // Loads the saved list and, with first set, starts an auto scan. The scan's first await
        // returns control here, so the constructor goes on while the search runs.
        LoadedLocalGameInfo(true);
        // Server refresh of the saved entries; it starts before the placeholder is appended.
        UpdateLocalGameInfo();

        // Placeholder entry appended last; it marks the end of real games for the exposure loop
        // and the empty check in JumpGameLibraryPage.
        LocalGameInfoSource.Add(new OPGameInfo { ID = "-1" });
        // Paging marshals to the UI dispatcher itself, so it is awaited off-thread. Exposure
        // follows once pages exist.
        _ = Task.Run(async () =>
         {
             await Paging();
             CardExposure();
         });
    }

    /// <summary>
    /// 进入页面埋点
    /// </summary>
    private void OPPageUserLibLoaded()
    {
        //埋点代码 -- 我的游戏 曝光
        var page = ViewModelLocator.UserMainPageVM.HistoryPage.Last();
        // Library page view, with the previous page taken from the history. The buffer is then
        // reset so that scroll exposures count only this visit.
        var pageViewEvent = new PageViewEvent(new()
        {
            current_page = BIAppPage.USER_LIBRARY_PAGE,
            front_page = BusinessObjectConverters.GetBIPage(page)
        });

        OPLogHelper.PostOpLog(pageViewEvent, ViewModelLocator.UserInfoVM?.UserInfo);

        //开始曝光游戏
        GameExposeSource.Clear();
    }

    /// <summary>
    /// 离开页面埋点
    /// </summary>
    private void OPPageUserLibUnLoaded()
    {
        //OPPageUserLib离开埋点
        var voevents = new List<VoEvent>();
        // Each buffered exposure becomes one ContentExpose, and all of them go out in a single
        // batch. The buffer is cleared afterwards so the next visit starts empty.
        GameExposeSource.ForEach(item =>
        {
            voevents.Add(new ContentExpose(item));
        });
        OPLogHelper.PostOpLogs(voevents, ViewModelLocator.UserInfoVM?.UserInfo);

        GameExposeSource.Clear();
    }

    /// <summary>
    /// 游戏列表滚动
    /// </summary>
    private void GameListScrollChanged(ScrollChangedEventArgs e)
    {
        // Walks up from the ScrollViewer that raised the event to its enclosing CustomListBox;
        // `as` gives null when the source is not a ScrollViewer.
        var customListBox = (e.Source as ScrollViewer).GetParentObject<CustomListBox>();

        // Hands the list box and the shared buffer to CheckItemsVisibility, tagged with the
        // scroll-list site and the installed-games page.
        BusinessObjectConverters.CheckItemsVisibility(customListBox, GameExposeSource, BIExposureSite.LIBRARY_SCROLL_LIST.GetDescription(), BIAppPage.LOCAL_INSTALLED_GAME_PAGE);
    }

    /// <summary>
    /// 游戏库
    /// </summary>
    private void JumpGameLibraryPage()
    {
        // A count of one means only the placeholder is left, so the user is sent to the main game
        // list instead of an empty library.
        if (LocalGameInfoSource.Count == 1)
        {
            //引导加速页面

            ViewModelLocator.MainVM.MainPageJump(MainPageEnum.GameList);
            return;
        }

        // Opens the library and passes the current page as the page to return to.
        ViewModelLocator.UserMainPageVM.MainPageJump(MainPageEnum.UserGamesLibrary, ViewModelLocator.UserMainPageVM.CurrentPage);
    }

    /// <summary>
    /// Reports true when a desktop shortcut name equals the game's Shortcut exactly, or when a
    /// detected launcher lists the game. Any exception is logged as a warning and gives false.
    /// </summary>
    public bool LocalGameExists(OPGameInfo gameInfo)
    {
        try
        {
            // commonLinks reads the current user's desktop and userLinks the all-users desktop.
            // Both queries are lazy, so each Any and Select re-reads the folder.
            var commonLinks = new[] { "*.lnk", "*.url" }.SelectMany(i => Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), i));
            var userLinks = new[] { "*.lnk", "*.url" }.SelectMany(i => Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), i));

            var local_links = new List<string>();

            if (commonLinks.Any())
                local_links.AddRange(commonLinks.Select(x => Path.GetFileName(x)));

            if (userLinks.Any())
            {
                local_links.AddRange(userLinks.Select(x => Path.GetFileName(x)));
            }


            // Compares file names including extension, e.g. "Game.lnk", with ordinary
            // case-sensitive string equality.
            if (local_links.Exists(x => x == gameInfo.Shortcut))
            {
                return true;
            }

            // QueryOnlineData is set in the launcher options before GetLaunchers enumerates the
            // launchers and their games.
            LauncherManager manager = new(new() { QueryOnlineData = true });

            var launchers = manager.GetLaunchers();

            // First match: any launcher game whose Id equals the game's Platform value as a
            // string.
            if (launchers.Any(launcher => launcher.Games.Any(game => game.Id == gameInfo.Platform.ToString())))
            {
                return true;
            }


            // Second match, by platform entry: the launcher type's integer must equal the entry's
            // ID, and the game Id must equal its PlatformId. Example: launcher type 1 and game
            // "570" match an entry with ID "1" and PlatformId "570".
            return launchers.Any(launcher => launcher.Games.Any(game => gameInfo.PlatformList.Any(gp => gp.ID == ((int)launcher.Type).ToString() && game.Id == gp.PlatformId)));
        }
        catch (Exception ex)
        {
            Log.Warning(ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Auto scans come from first load; they animate only when the caller asks.
    /// </summary>
    private async void AutoScanLocalGame(bool play_animation) => await ScanLocalGame(isauto: true, play_animation);

    /// <summary>
    /// Manual scans always animate and never run the comparison search.
    /// </summary>
    private async void ManualScanLocalGame() => await ScanLocalGame(isauto: false, play_animation: true);

    /// <summary>
    /// 扫描本地游戏
    /// </summary>
    /// <returns></returns>
    private async Task ScanLocalGame(bool isauto, bool play_animation)
    {
        if (play_animation)
            IsScanLocalGaming = true;

        // Measures the search for the reported scanTime and for the minimum one-second wait below.
        var stopWatch = new Stopwatch();
        stopWatch.Start();

        List<OPGameInfo> found_games = new();
        bool search_status = false;
        long scanTime = 0;
        // The whole search runs on a worker thread; the list is updated only after it completes.
        await Task.Factory.StartNew(() =>
          {
              // Posts the START install event and waits for it before scanning; scanTime is still
              // 0 here.
              OPLogHelper.PostOpLogWait(new GameAccEvent.GameInstall(
                new OPGameInfo(),
                new()
                {
                    current_page = BIAppPage.LOCAL_INSTALLED_GAME_PAGE,
                    expose_row = "0",
                    expose_column = "0",
                    game_name = "",
                    id = 0,
                    content_type = BIContentType.GAME.GetDescription()

                },
                isauto ? BIGameAcquisitionType.AUTO : BIGameAcquisitionType.MANUAL_SELECTED,
                BIGameInstallStatus.START,
                scanTime
            ));
              LauncherManager manager = new(new() { QueryOnlineData = true });

              var launchers = manager.GetLaunchers();
              // Anonymous {type, appid} objects, with type as the launcher enum's integer; this is
              // the form sent to both searches.
              var platforms_games = new List<dynamic>();
              foreach (var launcher in launchers)
              {
                  Serilog.Log.Logger.Debug($"Launcher name: {launcher.Name} Launcher exist: {launcher.IsInstalled} Launcher path:{launcher.InstallDir} app:{launcher.Executable}");
                  Serilog.Log.Logger.Debug("Games:");
                  foreach (var game in launcher.Games)
                  {
                      Serilog.Log.Logger.Debug("Game ID: " + game.Id + " Game Name: " + game.Name);
                      // Only steam, epic, origin, ubi and battle games are sent; games from other
                      // launcher types are left out.
                      switch (launcher.Type)
                      {
                          case LauncherType.steam:
                              platforms_games.Add(new { type = (int)LauncherType.steam, appid = game.Id });
                              break;
                          case LauncherType.epic:
                              platforms_games.Add(new { type = (int)LauncherType.epic, appid = game.Id });
                              break;
                          case LauncherType.origin:
                              platforms_games.Add(new { type = (int)LauncherType.origin, appid = game.Id });
                              break;
                          case LauncherType.ubi:
                              platforms_games.Add(new { type = (int)LauncherType.ubi, appid = game.Id });
                              break;
                          case LauncherType.battle:
                              platforms_games.Add(new { type = (int)LauncherType.battle, appid = game.Id });
                              break;
                      }
                  }
              }
              var commonLinks = new[] { "*.lnk", "*.url" }.SelectMany(i => Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), i));
              if (commonLinks.Any())
                  Log.Debug($"find user desktop local links ->{string.Join(",", commonLinks)}");

              var userLinks = new[] { "*.lnk", "*.url" }.SelectMany(i => Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), i));
              if (userLinks.Any())
                  Log.Debug($"find common desktop local links ->{string.Join(",", userLinks)}");

              // Only file names are sent, not full paths, so the server sees e.g. "Game.lnk".
              var local_links = new List<string>();

              if (commonLinks.Any())
                  local_links.AddRange(commonLinks.Select(x => Path.GetFileName(x)));

              if (userLinks.Any())
              {
                  local_links.AddRange(userLinks.Select(x => Path.GetFileName(x)));
              }



              if (local_links.Any())
              {
                  var links = String.Join(',', local_links);
                  Log.Debug($"find local links ->{links}");
              }


              // Results are taken only from a successful response. Success with no games still
              // sets search_status, so that case reaches the "nothing found" branch rather than
              // the network-error one.
              var netLocalGameSearch = new NetLocalGameSearch(platforms_games, local_links);
               netLocalGameSearch.Fire();
               if (netLocalGameSearch.CurrentRespose.IsSuccessful)
               {
                   if (netLocalGameSearch.GamesRs?.Games?.Any() ?? false)
                       found_games.AddRange(netLocalGameSearch.GamesRs.Games);
                   search_status = true;
               }
               stopWatch.Stop();
               scanTime = stopWatch.ElapsedMilliseconds;
               // Pads a fast successful search to about one second: 300 ms elapsed sleeps 700 ms.
               // scanTime keeps the measured 300.
               if (scanTime < 1000 & search_status) Thread.Sleep((int)(1000 - scanTime));

               // Auto scans also start NetLocalGameSearchEx with the same inputs, as a detached
               // task. Its result never changes the list; it only feeds the mismatch report below.
               if (isauto)
               {
                   Task.Run(async () =>
                   {
                       try
                       {
                           var netLocalGameSearchEx = new NetLocalGameSearchEx(platforms_games, local_links);
                           netLocalGameSearchEx.Fire();
                           if (netLocalGameSearchEx.CurrentRespose.IsSuccessful)
                           {
                               if (netLocalGameSearch.CurrentRespose.IsSuccessful)
                               {
                                   // Only counts are compared: 3 vs 5 games is reported, while two
                                   // different sets of equal size are not.
                                   if (netLocalGameSearch.GamesRs?.Games?.Count!=netLocalGameSearchEx.GamesRs?.Games?.Count)
                                   {
                                       StringBuilder stringBuilder = new();
                                       stringBuilder.AppendLine($"pc search game count->{netLocalGameSearch.GamesRs?.Games?.Count} fusion search game count ->{netLocalGameSearchEx.GamesRs?.Games?.Count}");
                                       stringBuilder.AppendLine($"pc games->{(netLocalGameSearch.GamesRs?.Games != null ? String.Join(",", netLocalGameSearch.GamesRs?.Games?.Select(x => x.ID) ?? Array.Empty<string>()) : "null")}");

                                       stringBuilder.AppendLine($"fusion games->{(netLocalGameSearchEx.GamesRs?.Games != null ? String.Join(",", netLocalGameSearchEx.GamesRs?.Games?.Select(x => x.ID) ?? Array.Empty<string>()) : "null")}");
                                       stringBuilder.AppendLine($"platforms values-> {SerializationHelper.GetSerialization(platforms_games)} local links values->{(local_links != null & local_links.Any() ? String.Join(",", local_links) : "null")}");
                                       // Builds a log body from both ID lists and the inputs with
                                       // BILogFile, then posts it as a GameInsatll2 event.
                                       var bodystring = await ViewModelLocator.AppFeedBackVM.BILogFile(stringBuilder.ToString()).ConfigureAwait(false);
                                       OPLogHelper.PostOpLog(new GameAccEvent.GameInsatll2(bodystring), ViewModelLocator.UserInfoVM?.UserInfo);
                                   }
                               }
                           }
                       }
                       catch (Exception e)
                       {

                           throw;
                       }

                   });

               }
           });


        // Cleared whether or not the animation was turned on.
        IsScanLocalGaming = false;


        // A failed request shows a toast on the UI thread, posts a FAIL event with the elapsed
        // time, and returns with the list unchanged.
        if (!search_status)
        {
            //搜索失败埋点
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Toast.Show("网络异常请稍后再试.",
                WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain), 1500);
            });

            OPLogHelper.PostOpLog(new GameAccEvent.GameInstall(
                    new OPGameInfo(),
                    new()
                    {
                        current_page = BIAppPage.LOCAL_INSTALLED_GAME_PAGE
                    },
                    isauto ? BIGameAcquisitionType.AUTO : BIGameAcquisitionType.MANUAL_SELECTED,
                    BIGameInstallStatus.FAIL,
                    scanTime,
                    false,
                    errormsg: "请求异常"
                ));
            return;
        }

        if (found_games?.Any()==true)
        {
            // Works on a copy without the placeholder, so the comparison and merge only see real
            // games.
            var currentgames = new List<OPGameInfo>(LocalGameInfoSource);

            if (currentgames.ToList().Any(x => x.ID == "-1"))
            {
                currentgames.Remove(currentgames.First(x => x.ID == "-1"));
            }

            // Except keeps found games that GameInfoComparer does not match in the current list,
            // with duplicates removed.
            var new_install_game = found_games?.Except<OPGameInfo>(currentgames, new GameInfoComparer()).ToList();





            // An auto scan with nothing new stops here without saving or repaging. A manual scan
            // rebuilds the list even then.
            if (isauto && new_install_game?.Any()==false)
            {
                Log.Information("auto game scan not new game");
                return;
            }



            // Existing games keep their order, new ones follow, and the placeholder goes last.
            // DistinctBy keeps the first entry per ID, e.g. [A,B] plus [C] gives [A,B,C,-1].
            List<OPGameInfo> OPGames = new();
            OPGames.AddRange(currentgames);
            OPGames.AddRange(new_install_game);
            OPGames.Add(new OPGameInfo { ID = "-1" });
            LocalGameInfoSource = new ObservableCollection<OPGameInfo>(OPGames.DistinctBy(x => x.ID));

            // Persists the merged list before the pages are rebuilt from it.
            SaveLocalGameInfo();
             await Paging();
            // Install SUCCESS events go out on the thread pool, one awaited post per new game, so
            // the caller is not held up.
            if (new_install_game?.Any()==true)
            {
                //添加游戏库埋点
                ThreadPool.QueueUserWorkItem(ob =>
                {

                        // expose_column is the 1-based position in the list of new games. The
                        // placeholder is never among found_games, so the removal below finds
                        // nothing. int.Parse throws if a game ID is not numeric.
                        var new_games_copy = new List<OPGameInfo>(new_install_game);

                        if (new_games_copy.ToList().Any(x => x.ID == "-1"))
                        {
                            new_games_copy.Remove(new_games_copy.First(x => x.ID == "-1"));
                        }

                        new_install_game.ForEach(ng =>
                    {

                        OPLogHelper.PostOpLogWait(new GameAccEvent.GameInstall(
                            ng,
                            new()
                            {
                                current_page = BIAppPage.LOCAL_INSTALLED_GAME_PAGE,
                                expose_row = "1",
                                expose_column = (new_games_copy.IndexOf(ng) + 1).ToString(),
                                game_name = ng.Name,
                                id = int.Parse(ng.ID),
                                content_type = BIContentType.GAME.GetDescription()
                            },
                            isauto ? BIGameAcquisitionType.AUTO : BIGameAcquisitionType.MANUAL_SELECTED,
                            BIGameInstallStatus.SUCCESS,
                            scanTime,
                            result: true
                        ));

                    });
                });
            }
        }
        else
        {
            //扫描失败
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Reached when the search succeeded but returned no games; posts a FAIL event with
                // its own error message.
                Toast.Show("暂未发现本地安装游戏信息.",WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain), 1500);
            });

            OPLogHelper.PostOpLog(new GameAccEvent.GameInstall(
                new OPGameInfo(),
                new()
                {
                    current_page = BIAppPage.LOCAL_INSTALLED_GAME_PAGE
                },
                isauto ? BIGameAcquisitionType.AUTO : BIGameAcquisitionType.MANUAL_SELECTED,
                BIGameInstallStatus.FAIL,
                scanTime,
                false,
                errormsg: "未发现任何游戏"
            ));
        }
    }



    /// <summary>
    /// Batch-fetches server data for the saved IDs and swaps each matching entry in place, then
    /// repages. Server games with no saved match are ignored.
    /// </summary>
    private async void UpdateLocalGameInfo()
    {
        // Runs before the placeholder is added, so a count cannot tell whether games were saved.
        if (!LocalGameInfoSource.Any(x => x.ID != "-1"))
        {
            return;
        }

        // queryStrings stays a lazy view over the collection; gameIds is a snapshot from which the
        // first "-1" is removed.
        var queryStrings = LocalGameInfoSource.Select(game => game.ID);

        var gameIds = queryStrings.ToList();

        gameIds.Remove("-1");

        if (!queryStrings.Any()) return;

     
        // The network call runs on the thread pool; the awaited result is then applied here.
        var task = Task.Run(() =>
        {
            var netBatchGame = new NetBatchGame(gameIds);
            netBatchGame.Fire();
            return netBatchGame;
        });

        await task;
       

        // The pattern is false when the task result is null or the response failed, so nothing
        // changes in those cases.
        if (task.Result?.CurrentRespose.IsSuccessful is true)
        {
            if (task.Result.GamesRs?.Games?.Count > 0)
            {
                Log.Logger.Information($"update local game count{task.Result.GamesRs?.Games?.Count}");
                foreach (var game in task.Result.GamesRs.Games)
                {
                    // Replacement goes through the indexer, so each matched entry raises a replace
                    // notification instead of a remove and add.
                    var savedGame = LocalGameInfoSource.FirstOrDefault(x => x.ID == game.ID);
                    if (savedGame != null)
                        LocalGameInfoSource[LocalGameInfoSource.IndexOf(savedGame)] = game;
                }

                // Paging is started without being awaited.
                _ = Paging();
            }
        }
    }

    /// <summary>
    /// 打开节点选择窗口
    /// </summary>
    [SupportedOSPlatform("windows")]
    private  void SelectNode(object values)
    {
        // Expects an object array holding the game info at index 0 and the trigger button's ID
        // string at index 1.
        var value = values as object[];
        var vm = ViewModelLocator.GameNodeVM;
        var info = (value[0] as OPGameInfo);
        var btn_id = value[1] as string;


        vm.CurrentGameInfo = info;
        // The area picker is chosen only for the "AccPageAreaSelect" button; other IDs select
        // nodes.
        vm.IsSelectArea = btn_id == "AccPageAreaSelect";
        vm.TriggerButton = BusinessObjectConverters.NodeChangeConverter(btn_id);

        #region 埋点代码-点击切换节点
            var events = new List<VoEvent>();
            // While accelerating, the event carries the current node as IP:port and the current
            // area. Otherwise those fields are empty strings.
            if (ViewModelLocator.AccServiceVM.GameAccStatus is AccStatus.RUNNING)
            {
                events.Add(new NodeStartChange(
                    info.ID,
                    info.Name,
                    $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                    ViewModelLocator.AccServiceVM.CurrentAccArea,
                    "",
                    "",
                    vm.TriggerButton, 
                    false, "",
                    true, false));
            }
            else //未加速情况下，当前节点区服为空
            {
                events.Add(new NodeStartChange(
                    info.ID,
                    info.Name,
                    "",
                    "",
                    "",
                    "",
                    vm.TriggerButton, 
                    false, "",
                    false, false));
            }
            // A dialog exposure is added only for the area and node buttons.
            if (btn_id == "AccPageAreaSelect" || btn_id == "AccPageNodeSelect")
            {
                events.Add(new DialogShowEvent(new BIDialogExposeInfo(BIAppPage.LOCAL_INSTALLED_GAME_DIALOG_PAGE,
                    BIShowWindowType.BUTTON, BIDialogType.NOMAL)));
            }


            OPLogHelper.PostOpLogs(events, ViewModelLocator.UserInfoVM?.UserInfo);
        #endregion

        // The window gets the same GameNodeVM that was just filled in.
        WindowManagementHelper.WinShow<GameNodeSelectWindow>(WindowsResources.NodeSelectWin, WindowsResources.AccelerMain, viewmodel: vm);
    }

    /// <summary>
    /// 跳转列表页面
    /// </summary>
    private void JumpGameListPage()
    {
        ViewModelLocator.MainVM.MainPageJump(MainPageEnum.GameList);
    }

    /// <summary>
    /// 加速卡片加速按钮
    /// </summary>
    /// <param name="game"></param>
    private void AddLocalGameInfo(object game)
    {

        // Three cases: running this game navigates to its acceleration page; running another game
        // asks for confirmation, stops it and starts this one; running nothing simply starts this
        // one.
        OPGameInfo info = (game as OPGameInfo);
        if (ViewModelLocator.AccServiceVM.GameAccStatus is AccStatus.RUNNING)
        {
            //跳转到当前游戏加速
            if (info.ID == ViewModelLocator.AccServiceVM.CurrentAccGame?.ID)
            {
                // The return page defaults to the user page's current page. When the main window
                // shows another page, that page becomes the return target and the main window
                // switches first.
                var upPage = ViewModelLocator.UserMainPageVM.CurrentPage;
                if (ViewModelLocator.MainVM.CurrentPage != MainPageEnum.UserMainPage)
                {
                    upPage = ViewModelLocator.MainVM.CurrentPage;
                    ViewModelLocator.MainVM.MainPageJump(MainPageEnum.UserMainPage);
                }
                ViewModelLocator.UserMainPageVM.MainPageJump(MainPageEnum.CurrentAcc, upPage);
                return;
            }
        }

        if (ViewModelLocator.AccServiceVM.GameAccStatus is AccStatus.RUNNING)
        {
            //需要切换到另一个游戏加速
            if (info.ID != ViewModelLocator.AccServiceVM.CurrentAccGame?.ID)
            {
                MsgWinViewModel msgWinViewModel = WindowManagementHelper.MessageBox<MessageWindow>(WindowsResources.MsgWin, new MsgWinViewModel { IsCancel = true, Message = "游戏加速中切换游戏加速可能导致当前游戏断线" }) as MsgWinViewModel;
                // Only Cancel aborts; any other result goes on to switch.
                if (msgWinViewModel.Result == MessageBoxResult.Cancel)
                {
                    return;
                }

                // The running game is stopped with a switch-game reason before the new start.
                ViewModelLocator.AccServiceVM.Stop(new BIGameAccImportInfo() { action_type = BIAccActionType.SWITCH_GAME.GetDescription(), current_page = BIAppPage.GAMELIST_PAGE });

            }
        }


        // The converter supplies the start-event details; action_type is then set to
        // start-acceleration.
        var bIGameAccImportInfo = BusinessObjectConverters.BIGameListAccImportInfoConverter();
        bIGameAccImportInfo.action_type = BIAccActionType.START_TO_ACCELERATE.GetDescription();
        
        ViewModelLocator.AccServiceVM.Start(
                        info,
                        bIGameAccImportInfo
                    );
        return;
    }

    /// <summary>
    /// 在列表头部新增
    /// </summary>
    /// <param name="game"></param>
    /// <param name="index"></param>
    public void InsertLocalGameInfo(OPGameInfo game, int index = 0)
    {
        // Removes any entry with the same ID first, so the game moves rather than appearing twice.
        if (LocalGameInfoSource.Any(x => x.ID == game.ID))
        {
            LocalGameInfoSource.Remove(LocalGameInfoSource.First(x => x.ID == game.ID));
        }
        // The index must be from 0 to the count after removal, or Insert throws. The default 0
        // puts the game first, and the placeholder stays where it was.
        LocalGameInfoSource.Insert(index, game);

        SaveLocalGameInfo();

        _ = Paging();
    }

    /// <summary>
    /// 删除本地游戏
    /// </summary>
    /// <param name="game"></param>
    public void DeleteLocalGameInfo(OPGameInfo game)
    {
        // The uninstall click is logged before the game is removed.
        OPLogHelper.PostOpLog(
                BusinessObjectConverters.GetGameCardContentClickEvent(
                    BIClickType.UNINSTALL,
                    game
                   ), ViewModelLocator.UserInfoVM?.UserInfo);

        // Removes by equality. The next line wraps the same items in a new collection so the
        // property setter raises a change notification.
        LocalGameInfoSource.Remove(game);
        LocalGameInfoSource = new ObservableCollection<OPGameInfo>(_LocalGameInfoSource);
        SaveLocalGameInfo();
        _ = Paging();
    }

    private void SaveLocalGameInfo()
    {
       
        // The placeholder is filtered out, so it is never persisted; it is re-added in memory
        // elsewhere.
        var gameInfos = LocalGameInfoSource.Where(x=>x.ID!="-1");

        OPNetGlobalSetting.MK.TrySet("gamelist", SerializationHelper.GetSerialization(gameInfos.ToList()));
    }

    /// <summary>
    /// 加载本地信息
    /// </summary>
    public void LoadedLocalGameInfo(bool first = false)
    {
        // The list is replaced only when the key exists; otherwise the current collection stays.
        if (OPNetGlobalSetting.MK.TryGetString("gamelist", out var josn))
        {
            var localGameInfos = SerializationHelper.ScriptDeserialize<List<OPGameInfo>>(josn);
            LocalGameInfoSource = new ObservableCollection<OPGameInfo>(localGameInfos);
        }

        LoadLocalGameConfig();

        if (first)
        {
            // The animation plays when zero or one game was loaded. During construction the
            // placeholder has not been added yet, so the count is of saved games only.
            AutoScanLocalGame(LocalGameInfoSource?.Count <= 1);
        }
    }

    private void TabSelected(SelectionChangedEventArgs args)
    {
        var tabControl = args.Source as TabControl;

        // A selection of -1, meaning nothing selected, is forced back to the first tab.
        if (tabControl.SelectedIndex <= 0)
            tabControl.SelectedIndex = 0;
    }

    private void MouseWheel(MouseWheelEventArgs e)
    {
        // Returns at once when SingletonPattern reports true for "PageCommand"; otherwise it takes
        // one page step and then releases the name.
        if (MutexHelper.SingletonPattern("PageCommand")) return;

        // A positive Delta is a wheel-up turn and goes to the previous page.
        if (e.Delta > 0)
        {
            PageUpCommand.Execute(null);
        }
        else
        {
            PageDownCommand.Execute(null);
        }

        MutexHelper.UnloadSingletonPattern("PageCommand");
    }

    /// <summary>
    /// 页面后退按钮
    /// </summary>
    /// <param name="o"></param>
    private void PageUp(object o)
    {
        // Does nothing on the first page.
        if (TabPageIndex - 1 < 0)
            return;

        TabPageIndex--;
        CardExposure();

    }

    /// <summary>
    /// 页面前进按钮
    /// </summary>
    /// <param name="o"></param>
    private void PageDown(object o)
    {
        // Does nothing on the last page; with no pages Count is 0, so it always returns.
        if (TabPageIndex + 1 >= LocalPageSource.Count)
            return;

        TabPageIndex++;
        CardExposure();

    }

    /// <summary>
    /// 曝光卡片
    /// </summary>
    private void CardExposure()
    {
        // Runs on the thread pool. One exposure is posted per game on the current page, and the
        // column is its 1-based position there.
        Task.Run(() =>
        {
            var ExposeList = new List<BIContentExpose>();
            if (TabPageIndex < 0) return;
            // Copies the page's items so the loop walks a fixed snapshot.
            var page_data = new List<OPGameInfo>(LocalPageSource[TabPageIndex].CurrentPageSource);
            foreach (var gameFile in page_data)
            {
                // The placeholder sits after all real games, so stopping there ends the page. For
                // example, [A,B,-1] exposes A in column 1 and B in column 2.
                if (gameFile.ID == "-1") break;

                BIContentExpose GameExpose = new()
                {
                    id = int.Parse(gameFile.ID),
                    game_name = gameFile.Name,
                    current_page = BIAppPage.LOCAL_INSTALLED_GAME_PAGE,
                    content_type = BIContentType.GAME.GetDescription(),
                    expose_site = BIExposureSite.LIBRARY_LIST.GetDescription(),
                    expose_row = "1",
                    expose_column = (page_data.IndexOf(gameFile) + 1).ToString(),
                    is_accelerating = ViewModelLocator.AccServiceVM.GameAccStatus is AccStatus.RUNNING && ViewModelLocator.AccServiceVM.CurrentAccGame?.ID == gameFile?.ID,
                };
                ExposeList.Add(GameExpose);

            }
            if (ExposeList.Any())
                OPLogHelper.PostOpLogs(
                        new List<VoEvent>(ExposeList.Select(x => new ContentExpose(x)).ToList()),
                        ViewModelLocator.UserInfoVM?.UserInfo
                    );
        });
    }

    /// <summary>
    /// 分页函数
    /// </summary>
    private async Task Paging()
    {
        //重复赋值_LocalPageSource，线程池调用的时候会成为空，锁底层会因值被修改，导致报错
        await DispatcherHelper.UIDispatcher.InvokeAsync(() =>
        {
            // Pages are built into a local collection and assigned once, so bindings see a single
            // replacement.
            if (LocalGameInfoSource.Any())
            {
                ObservableCollection<LocalPageMode> pages = new();

                var pageHelper = new PageHelper<OPGameInfo>(4, LocalGameInfoSource.ToList());
                // Creates one LocalPageMode per page index from 0 to Pagecount - 1, each holding
                // PageGo(i).
                for (int i = 0; i < pageHelper.Pagecount; i++)
                {
                    pages.Add(new LocalPageMode() { CurrentPageSource = new ObservableCollection<OPGameInfo>(pageHelper.PageGo(i)) });
                }

                LocalPageSource = pages;
            }
            else
            {
                // An empty list gives an empty page collection.
                LocalPageSource = new();
            }
        });
    }


    #region 本地单机游戏游戏
    /// <summary>
    /// Leaves LocalGameConfig as it is when the key is missing or blank.
    /// </summary>
    private void LoadLocalGameConfig()
    {
        OPNetGlobalSetting.MK.TryGetString("local_game", out var josn);
        if (!josn.IsNullOrWhiteSpace())
        {
            LocalGameConfig = SerializationHelper.ScriptDeserialize<List<LocalGameInfo>>(josn);
        }
    }
    /// <summary>
    /// On a miss the config is reloaded from the store and searched once more. If it is still
    /// missing, a new entry with only the ID is returned without being added.
    /// </summary>
    public LocalGameInfo GetLocalGameInfo(string gameID)
    {
        if (LocalGameConfig.Any(x => x.ID == gameID.ToString()))
        {
            return LocalGameConfig.Find(x => x.ID == gameID.ToString());
        }
        else
        {
            OPNetGlobalSetting.MK.TryGetString("local_game", out var josn);

            LoadLocalGameConfig();

            if (LocalGameConfig.Any(x => x.ID == gameID.ToString()))
            {
                return LocalGameConfig.Find(x => x.ID == gameID.ToString());
            }

        };

        return new LocalGameInfo() { ID = gameID.ToString() };
    }
    /// <summary>
    /// Replaces any entry with the same ID, appends the new one, and saves the whole list back
    /// under "local_game".
    /// </summary>
    public void SetLocalGameConfig(LocalGameInfo gameInfo)
    {
        if (LocalGameConfig.Any(x => x.ID == gameInfo.ID))
        {
            LocalGameConfig.Remove(LocalGameConfig.Find(x => x.ID == gameInfo.ID));
        }
        LocalGameConfig.Add(gameInfo);
        OPNetGlobalSetting.MK.TrySet("local_game", SerializationHelper.GetSerialization(LocalGameConfig));
    }
    #endregion
}
