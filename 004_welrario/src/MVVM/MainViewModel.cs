/*
 * Main window view model for the accelerator client: it builds the window's commands, registers
 * the window, and wires a frame navigation service to three pages. It also drives a debounced game
 * search and handles the tray and system menus, and it logs user actions as BI events through
 * OPLogHelper. NavigationService is only created in MainWinLoaded, so page jumps are gated by
 * WinIsLoaded. Closing goes through MainClosed, where CloseType and TotrayExit (set by
 * IconMenuCloseWin or ExitApp beforehand) decide whether the app hides, exits with a
 * forced-termination timeout, or just closes the window, and which BI events are flushed first.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using welrario.OPWIN;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using System;
using System.Linq;
using welrario.UI.OFrame;
using Newtonsoft.Json;
using welrario.Model.Enum;
using welrario.MVVM.Model;
using welrario.MVVM.Model.Enum;
using System.Diagnostics;
using System.Collections.Generic;
using welrario.UI.CustomControl;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using welrario.UI.Converter;
using welrario.UI.Command;
using welrario.UI.Button;
using welrario.UI;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using accelerlib.Extension;

namespace welrario.MVVM
{
    /// <summary>
    /// Other view models are reached through ViewModelLocator, and this instance is itself read
    /// back as ViewModelLocator.MainVM in IconMenuCloseWin and MainClosed.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class MainViewModel : ObservableObject
    {

        private string version;
        private string channel;
        /// <summary>
        /// Only IconMenuCloseWin (notify_close) and ExitApp (msg_close) assign this; MainClosed
        /// treats any other value as a close-button exit.
        /// </summary>
        private AppCloseType closeType;
        private string title;


        /// <summary>
        /// Null until MainWinLoaded runs, so MainPageJump and GameSearchPageGoBack depend on the
        /// window having loaded.
        /// </summary>
        public welrario.UI.OFrame.NavigationService<MainPageEnum> NavigationService;
        /// <summary>
        /// 版本信息
        /// </summary>
        public string Version { get => version; set => SetProperty(ref version, value); }
        /// <summary>
        /// 渠道信息
        /// </summary>
        public string Channel { get => channel; set => SetProperty(ref channel, value); }

        /// <summary>
        /// Starts on the user main page, matching the page MainWinLoaded navigates to first.
        /// </summary>
        private MainPageEnum currentPage = MainPageEnum.UserMainPage;
        public MainPageEnum CurrentPage { get => currentPage; set => SetProperty(ref currentPage, value); }

        public AppCloseType CloseType { get => closeType; private set => SetProperty(ref closeType, value); }

        public string Title { get => title; set => SetProperty(ref title, value); }
        /// <summary>
        /// Set at the end of MainWinLoaded; MainPageChanged ignores tab changes until then.
        /// </summary>
        public bool WinIsLoaded { get; private set; }

        public ICommand MainWinLoadedCommand { get; set; }
        public ICommand MainWinClosedCommand { get; set; }
        public ICommand SearchChangedCommand { get; set; }
        public ICommand MainPageChangedCommand { get; set; }
        public ICommand MainWinMinCommand { get; set; }

        public ICommand MainWinMsgCommand { get; set; }
        public ICommand MenuClickCommand { get; set; }

        public ICommand IconMenuShowWinCommand { get; set; }
        public ICommand IconMenuCloseWinCommand { get; set; }
        public ICommand ShowExhangeCodeWinCommand { get; set; }
        public ICommand ShowInvitationCodeCommand { get; set; }
        public ICommand KeyDownSearchCommand { get; set; }

        public ICommand GotFocusCommand { get; set; }

        public ICommand MainPageButtonClickCommand { get; set; }
        public ICommand GameStartMinCommand { get; set; }

        string currentSearchText;
        public string CurrentSearchText { get => currentSearchText; set => SetProperty(ref currentSearchText, value); }
        /// <summary>
        /// Last search text accepted by SearchChanged, used to skip repeated searches for unchanged
        /// text; reset to empty when the box is cleared.
        /// </summary>
        string SearchTextConfirm;
        /// <summary>
        /// One-shot debounce timer; each accepted search disposes the previous one, so only the
        /// latest pending search can fire.
        /// </summary>
        System.Threading.Timer? SearchTimer;

        /// <summary>
        /// When true, MainClosed skips its running-acceleration confirmation and takes the exit
        /// branch instead of a plain window close.
        /// </summary>
        public bool TotrayExit { get; set; } = false;
        /// <summary>
        /// Created signaled, so the first waiter in SearchChanged passes immediately;
        /// SearchChanged's finally block re-signals it.
        /// </summary>
        private AutoResetEvent searchAutoResetEvent = new AutoResetEvent(true);

        public MainViewModel()
        {
            Version = "ver:" + AppHelper.GetVersion();
            // Four channel values joined with colons after a "chd:" prefix, e.g. "chd:a:b:c:d".
            Channel = $"chd:{AppHelper.GetOriginalChannel()}:{AppHelper.GetOriginalScChannel()}:{AppHelper.GetChannel()}:{AppHelper.GetSecondChannel()}";
            Title = AppHelper.GetProductName();
            MainWinLoadedCommand = new RelayCommand<RoutedEventArgs>(MainWinLoaded);
            MainWinClosedCommand = new RelayCommand(MainClosed);
            SearchChangedCommand = new RelayCommand<RoutedEventArgs>(SearchChanged);
            MainPageChangedCommand = new RelayCommand<string>(MainPageChanged);
            MainWinMinCommand = new RelayCommand(MainWinMin); 
            GameStartMinCommand = new RelayCommand(GameStartMin);
            // Assigns a shared static command, so menu item clicks anywhere that use
            // CustomCommands.SystemMenuCommand route to MenuItemClick of the most recently
            // constructed instance.
            CustomCommands.SystemMenuCommand = new RelayCommand<object>(MenuItemClick);
            MainPageButtonClickCommand = new RelayCommand<string>(MainPageButtonClick);
            MenuClickCommand = new RelayCommand<MouseButtonEventArgs>(MenuClick);
            IconMenuShowWinCommand = new RelayCommand(IconMenuShowWin);
            IconMenuCloseWinCommand = new RelayCommand(IconMenuCloseWin);
            ShowExhangeCodeWinCommand = new RelayCommand(ShowExhangeCodeWin);
            KeyDownSearchCommand = new RelayCommand<KeyEventArgs>(KeyDownSearch);
            MainWinMsgCommand = new RelayCommand(MainWinMsg);
            //主页点击上报
            GotFocusCommand = new RelayCommand(() => { OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.MainWindowFocus, BIControlFunType.fun_minimizeGood)), ViewModelLocator.UserInfoVM?.UserInfo); });
            ViewModelLocator.AppSettingVM.AutoStartupInit();
        }

        /// <summary>
        /// Minimizes the main window like MainWinMin, but without posting a BI event.
        /// </summary>
        private void GameStartMin()
        {
            MainWindow win = WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain);
            SystemCommands.MinimizeWindow(win);
        }

        /// <summary>
        /// Only logs the click; the actual page switch happens in MainPageChanged with the same tag
        /// values.
        /// </summary>
        private void MainPageButtonClick(string tag)
        {
            if (tag == "usermainpage")
            {
                OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.UserHomeButton, BIControlFunType.fun_userHome)), ViewModelLocator.UserInfoVM?.UserInfo);
            }
            else
            {
                OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.GameListButton, BIControlFunType.fun_gameList)), ViewModelLocator.UserInfoVM?.UserInfo);
            }
        }

        /// <summary>
        /// Enter forces a search by passing null, which makes SearchChanged accept the text even if
        /// it equals the last confirmed one.
        /// </summary>
        private void KeyDownSearch(KeyEventArgs eventArgs)
        {
            if (eventArgs.Key == Key.Enter)
            {
                SearchChanged(null);
            }
        }
        private void MainWinMsg()
        {
            WindowManagementHelper.WinShow<UserMessageBoxWin>(WindowsResources.UserMessageWin, WindowsResources.AccelerMain, true, null);
        }
        /// <summary>
        /// The exchange window opens only when CheckUserLoginStatus returns true.
        /// </summary>
        private void ShowExhangeCodeWin()
        {
            if (ViewModelLocator.UserInfoVM.CheckUserLoginStatus())
            {
                WindowManagementHelper.WinShow<ExchangeWindow>(WindowsResources.ExchangeWin, WindowsResources.AccelerMain, true);
            }
        }
        /// <summary>
        /// Restores the window from the tray icon and logs a page view whose front page is the most
        /// recent entry in the main page history.
        /// </summary>
        private void IconMenuShowWin()
        {
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.NotifyIcon, BIControlFunType.fun_notifyIconShow)), ViewModelLocator.UserInfoVM?.UserInfo);
            MainWindow win = WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain);
            MainPageEnum frontPage = ViewModelLocator.UserMainPageVM.HistoryPage.Last<MainPageEnum>();
            //记录tray唤醒
            var pageView = new PageViewEvent(new()
            {
                current_page = welrario.UI.Converter.BusinessObjectConverters.GetBIPage(ViewModelLocator.MainVM.CurrentPage),
                enter_way = BIPageEnterWay.widow_main_open,
                front_page = welrario.UI.Converter.BusinessObjectConverters.GetBIPage(frontPage),
            });
            OPLogHelper.PostOpLog(pageView, ViewModelLocator.UserInfoVM?.UserInfo);
            win.WinShow();
        }

        /// <summary>
        /// While acceleration is running, the user must confirm; cancelling returns without closing
        /// and resets TotrayExit.
        /// </summary>
        private void IconMenuCloseWin()
        {
            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
            {
                OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_tray_dialog, BIControlType.MenuIconDialogAcceling, BIControlFunType.fun_closeAccelerDialog)), ViewModelLocator.UserInfoVM?.UserInfo);
                var res = WindowManagementHelper.MessageBox<MessageWindow>(WindowsResources.MsgWin, new MsgWinViewModel()
                {
                    IsCancel = true,
                    Message = "加速中如果退出可能导致游戏断线"
                }) as MsgWinViewModel;
                if (res.Result == MessageBoxResult.Cancel)
                {
                    ViewModelLocator.MainVM.TotrayExit = false;
                    return;
                }
            }
            // CloseType and TotrayExit are set before MainClosed so it skips the second
            // confirmation, hides the window, and logs a tray exit.
            this.CloseType = AppCloseType.notify_close;
            TotrayExit = true;
            MainClosed();
        }
        /// <summary>
        /// Builds and opens the account menu under the clicked image button; the menu resource is
        /// chosen by comparing LoginState with UnLogin.
        /// </summary>
        private void MenuClick(MouseButtonEventArgs btn)
        {
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.MenuIcon, BIControlFunType.fun_menuIcon)), ViewModelLocator.UserInfoVM?.UserInfo);
            ImageButton? btnObj = btn.Source as ImageButton;
            if (ViewModelLocator.UserInfoVM.LoginState == LoginStatus.UnLogin)
            {
                btnObj.ContextMenu = App.Current.Resources["LoginMenu"] as ContextMenu;
            }
            else
            {
                btnObj.ContextMenu = App.Current.Resources["NoLoginMenu"] as ContextMenu;
            }
            // Center placement plus a horizontal offset of half the button width shifts the menu
            // rightward from the button centre.
            btnObj.ContextMenu.PlacementTarget = btnObj;
            btnObj.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            btnObj.ContextMenu.HorizontalOffset = btnObj.ActualWidth / 2;
            // The vertical offset is bound to the menu's own ActualHeight through
            // HeightToOffsetConverter, with the button height as parameter, so it is recomputed
            // once the menu has been measured rather than using a height of zero before first
            // layout.
            Binding binding = new Binding("ActualHeight");
            binding.Source = btnObj.ContextMenu;
            binding.Converter = new HeightToOffsetConverter();
            binding.ConverterParameter = btnObj.ActualHeight;
            btnObj.ContextMenu.SetBinding(ContextMenu.VerticalOffsetProperty, binding);
            btnObj.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Dispatches on the clicked MenuItem's header text; unknown headers fall through to
        /// default and do nothing.
        /// </summary>
        private void MenuItemClick(object target)
        {
            if (target == null) return;
            var headText = (target as MenuItem).Header as string;
            switch (headText)
            {
                case "系统设置":
                    WindowManagementHelper.WinShow<AppSettingWindow>(WindowsResources.AppSettingWin, WindowsResources.AccelerMain);
                    break;
                case "退出登录":
                    // Logging out during acceleration asks for confirmation, the same as the close
                    // paths.
                    if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                    {
                        var res = WindowManagementHelper.MessageBox<MessageWindow>(WindowsResources.MsgWin, new MsgWinViewModel()
                        {
                            IsCancel = true,
                            Message = "加速中如果退出可能导致游戏断线"
                        }) as MsgWinViewModel;
                        if (res.Result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                    }
                    // The third argument is the inverse of the remember-account setting.
                    ViewModelLocator.UserInfoVM.LogOut(true, "", !OPNetGlobalSetting.GetRememberAccountStatus());
                    break;
                case "关于我们":
                    WindowManagementHelper.WinShow<AboutusWindow>(WindowsResources.AboutusWin, WindowsResources.AccelerMain);
                    break;
                case "问题反馈":
                    WindowManagementHelper.WinShow<AppFeedBackWindow>(WindowsResources.AppFeedBack, WindowsResources.AccelerMain);
                    break;
                case "邀请好友":
                    WindowManagementHelper.WinShow<InvitationCodeWindow>(WindowsResources.InvitationCodeWin, WindowsResources.AccelerMain);
                    break;
                case "兑换码":
                    WindowManagementHelper.WinShow<ExchangeWindow>(WindowsResources.ExchangeWin, WindowsResources.AccelerMain);
                    break;
                case "网络工具":
                    WindowManagementHelper.WinShow<NetworkfixToolsWindow>(WindowsResources.NetworkFixWin, WindowsResources.AccelerMain);
                    break;
                case "在线客服":
                    Uri uri = new Uri("https://chaten.soboten.com/chat/pc/v2/index.html?sysnum=YOUR_SYSNUM&channelid=4");
                    // Opens the support chat address through explorer.exe, with the URI quoted as
                    // a single argument.
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + uri.AbsoluteUri + "\"");
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Page keys used by the navigation service are the enum descriptions, so ConfigurePage and
        /// NavigateTo must both go through this method.
        /// </summary>
        private string EnumConverter(MainPageEnum status)
        {
            return status.GetDescription();
        }

        #region searchmethod

        /// <summary>
        /// async void command handler; awaits without ConfigureAwait, so when started on the UI
        /// thread the code after each await continues there.
        /// </summary>
        private async void SearchChanged(RoutedEventArgs e)
        {
            // Clearing the box resets the confirmed text and leaves the search page if it is
            // showing.
            if (string.IsNullOrWhiteSpace(currentSearchText))
            {
                SearchTextConfirm = "";
                if (CurrentPage == MainPageEnum.GameSearch)
                {
                    GameSearchPageGoBack();
                }
            }
            else
            {
                //重置计时器时
                //会有currsearchtext一直改变的情况 导致过滤列表失效
                //仅在回车触发时 对currsearchtext复制
                //添加线程锁 防止异步问题
                try
                {
                    // The wait runs on a pool thread so the UI thread is not blocked while another
                    // SearchChanged call holds the event.
                    await Task.Run(() => {searchAutoResetEvent.WaitOne();});
                    // Text equal to the last confirmed search is ignored unless the call came from
                    // Enter (e is null); the return inside try still runs the finally below.
                    if (SearchTextConfirm != currentSearchText || e == null)
                    {
                        SearchTextConfirm = currentSearchText;
                    }
                    else
                    {
                        return;
                    }
                }
                finally
                {
                    // Re-signals the event on every path, including the early return, so the next
                    // search can proceed.
                    await Task.Run(() => { searchAutoResetEvent.Set(); });
                }
                
                // Stops and disposes the earlier timer so a quicker sequence of edits restarts the
                // 300 ms delay.
                if (SearchTimer != null)
                {
                    SearchTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    SearchTimer.Dispose();
                }
                // Fires once after 300 ms on a thread-pool thread and reads currentSearchText at
                // that moment, so typing "a" then "ab" within 300 ms searches only "ab".
                SearchTimer = new System.Threading.Timer(o =>
                {
                    if (currentSearchText.IsNullOrWhiteSpace())
                    {
                        return;
                    }
                    ViewModelLocator.GameSearchVM.SearchGameList(currentSearchText, false);
                }, null, 300, Timeout.Infinite);
                // Switches to the search page immediately; results arrive when the timer fires.
                if (CurrentPage != MainPageEnum.GameSearch)
                {
                    MainPageJump(MainPageEnum.GameSearch);
                }
            }

        }
        /// <summary>
        /// Besides the search path, this can be called from outside to leave the search page.
        /// </summary>
        public void GameSearchPageGoBack()
        {
            NavigationService.GoBack();
            // Re-derives CurrentPage from the navigation key after going back, keeping the bound
            // property in step with the frame.
            CurrentPage = NavigationService.CurrentPageKey.GetEnumName<MainPageEnum>();
            ViewModelLocator.GameSearchVM?.Clear();
        }
        #endregion

        #region pageJumpMethod
        /// <summary>
        /// Any tag other than "usermainpage" leads to the game list.
        /// </summary>
        private void MainPageChanged(string tag)
        {
            if (WinIsLoaded)
            {
                if (tag == "usermainpage")
                {
                    MainPageJump(MainPageEnum.UserMainPage);
                }
                else
                {
                    MainPageJump(MainPageEnum.GameList);
                }
            }
        }

        /// <summary>
        /// Work is marshalled to the UI thread; every page except the user main page is appended to
        /// HistoryPage, which IconMenuShowWin and ActivateMainWin read as the previous page.
        /// </summary>
        public void MainPageJump(MainPageEnum page)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (page != MainPageEnum.UserMainPage)
                {
                    ViewModelLocator.UserMainPageVM.HistoryPage.Add(page);
                }
                NavigationService.NavigateTo(EnumConverter(page), true);
                CurrentPage = page;
            });
        }
        #endregion
        /// <summary>
        /// 展示窗口中的toast
        /// </summary>
        /// <param name="msg">展示信息</param>
        public void ShowMsg(string msg)
        {
            // Logs a snack-bar exposure, then shows a 1500 ms toast on the main window from the UI
            // thread.
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.SnackBar, BIControlFunType.fun_snackBarShow)), ViewModelLocator.UserInfoVM?.UserInfo);
            DispatcherHelper.CheckBeginInvokeOnUI(() => { Toast.Show(msg, WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain), 1500); });
        }

        /// <summary>
        /// Registers the window under AccelerMain before anything calls GetWin, then initializes
        /// user info.
        /// </summary>
        private void MainWinLoaded(RoutedEventArgs win)
        {
            WindowManagementHelper.AddWin<MainWindow>(win.Source as MainWindow, WindowsResources.AccelerMain);
            ViewModelLocator.UserInfoVM.init();

            // The service targets the frame named "MainPageFrame"; the three keys must match
            // EnumConverter output used by MainPageJump.
            NavigationService = new welrario.UI.OFrame.NavigationService<MainPageEnum>("MainPageFrame");
            NavigationService.ConfigurePage(EnumConverter(MainPageEnum.GameList), new Uri("../OPPage/OPGameListPage.xaml", UriKind.Relative), "");
            NavigationService.ConfigurePage(EnumConverter(MainPageEnum.UserMainPage), new Uri("../OPPage/UserMainPage.xaml", UriKind.Relative), "");
            NavigationService.ConfigurePage(EnumConverter(MainPageEnum.GameSearch), new Uri("../OPPage/GameSearchPage.xaml", UriKind.Relative), "");
            NavigationService.NavigateTo(EnumConverter(MainPageEnum.UserMainPage), true);
            // Set last so MainPageChanged only navigates after the pages are configured.
            WinIsLoaded = true;

        }
        /// <summary>
        /// Can be called from any thread: work runs through the window's Dispatcher, and it logs a
        /// page view with CurrentPage before showing the window.
        /// </summary>
        public void ActivateMainWin()
        {
            WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain).Dispatcher.InvokeAsync(() =>
            {
                MainWindow win = WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain);
                MainPageEnum frontPage = ViewModelLocator.UserMainPageVM.HistoryPage.Last<MainPageEnum>();
                //记录tray唤醒
                var pageView = new PageViewEvent(new()
                {
                    current_page = welrario.UI.Converter.BusinessObjectConverters.GetBIPage(CurrentPage),
                    enter_way = BIPageEnterWay.widow_main_open,
                    front_page = welrario.UI.Converter.BusinessObjectConverters.GetBIPage(frontPage),
                });
                OPLogHelper.PostOpLog(pageView, ViewModelLocator.UserInfoVM?.UserInfo);
                win.WinShow();
            });
        }

        private void MainWinMin()
        {
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.MinimizeButton, BIControlFunType.fun_minimize)), ViewModelLocator.UserInfoVM?.UserInfo);
            MainWindow win = WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain);
            SystemCommands.MinimizeWindow(win);
        }

        /// <summary>
        /// Application-initiated exit path: msg_close plus TotrayExit sends MainClosed to the exit
        /// branch, and no click event is logged for it.
        /// </summary>
        public void ExitApp()
        {
            CloseType = AppCloseType.msg_close;
            TotrayExit = true;
            MainClosed();
        }

        private bool Exiting = false;
        /// <summary>
        /// Runs for the window close command and for the tray and app exit paths; the acceleration
        /// confirmation appears only for a direct close when Totray is 0 and TotrayExit is false.
        /// </summary>
        private async void MainClosed()
        {
            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING && ViewModelLocator.AppSettingVM.Totray == 0 && !TotrayExit)
            {
                OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_exit_dialog, BIControlType.outerCloseButton, BIControlFunType.fun_closeAccelerDialog)), ViewModelLocator.UserInfoVM?.UserInfo);
                var res = WindowManagementHelper.MessageBox<MessageWindow>(WindowsResources.MsgWin, new MsgWinViewModel()
                {
                    IsCancel = true,
                    Message = "加速中如果退出可能导致游戏断线"
                }) as MsgWinViewModel;
                if (res.Result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // Exit branch: hides the window and arms a 10-second System.Timers.Timer that ends the
            // process with Environment.FailFast if shutdown has not finished by then.
            if (ViewModelLocator.MainVM.TotrayExit || ViewModelLocator.AppSettingVM.Totray == 0)
            {
                Exiting = true;
                var t = new System.Timers.Timer(10000);
                t.Elapsed += (o, s) =>
                {
                    Serilog.Log.Information("app exit timeout forced termination");
                    Environment.FailFast("app exit timeout forced termination");
                };
                t.Start();
                WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain).CloseHideWin();
            }
            else
            {
                // Non-exit branch (Totray not 0 and no TotrayExit) calls WinClose with false and
                // leaves the app running.
                WindowManagementHelper.WinClose(WindowsResources.AccelerMain, false);
            }
            // Set inside the background task and read after it; the awaited task completes before
            // the read.
            bool app_exit = false;
            await Task.Run(async () =>
            {
                //此处处理BI代码写的比较冗余以防bi改动 根据app状态确定bi
                List<VoEvent> biList = new List<VoEvent>();
                // notify_close and msg_close always exit; a close-button exit logs fun_minimize
                // when Totray is 1 (no exit) and fun_outerCloseExitApp otherwise (exit).
                if (CloseType == AppCloseType.notify_close)
                {
                    Serilog.Log.Information("最小化任务栏退出 BI上报");
                    app_exit = true;
                    biList.Add(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.MenuIconDialogAcceling, BIControlFunType.fun_outerCloseExitApp)));
                }
                else if (CloseType == AppCloseType.msg_close)
                {
                    app_exit = true;
                }
                else
                {
                    Serilog.Log.Information("关闭按钮退出 BI上报");
                    biList.Add(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.PAGE_USER_HOME, BIShowWindowType.window_main, BIControlType.outerCloseButton, ViewModelLocator.AppSettingVM.Totray == 1 ? BIControlFunType.fun_minimize : BIControlFunType.fun_outerCloseExitApp)));
                    if (ViewModelLocator.AppSettingVM.Totray != 1)
                    {
                        app_exit = true;
                    }

                }
                if (app_exit)
                {
                    // AppExitEvent is appended last so it is sent in the same batch as the click
                    // event.
                    biList.Add(new AppExitEvent());
                }
                // Waits for the batch upload before continuing, so the final window close happens
                // only after BI is posted.
                await OPLogHelper.PostOpLogsWait(biList, ViewModelLocator.UserInfoVM.UserInfo, true).ConfigureAwait(false);
            }).ConfigureAwait(false);
            // With no exit, the earlier WinClose or hide is the whole effect.
            if (!app_exit)
            {
                return;
            }
            // After ConfigureAwait(false) this runs off the UI thread, so the final close is
            // marshalled back through DispatcherHelper.
            DispatcherHelper.CheckBeginInvokeOnUI(() => { WindowManagementHelper.WinClose(WindowsResources.AccelerMain, false); });
        }
    }
}
