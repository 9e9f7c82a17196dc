using System.Net;
using System.Runtime.Versioning;
using System.Windows.Input;

using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using accelerlib.Extension;
using welrario.Model;
using welrario.Model.Enum;
using welrario.UI.Converter;
using welrario.UI.CustomControl;
using welrario.UI.OFrame;

using Serilog;

namespace welrario.MVVM;


/// <summary>
/// Description: ViewModel for user information management
/// Handles user authentication, login state management, user information
/// caching, and user interface page navigation. Manages the user lifecycle
/// from login to logout, including real-name authentication.
/// </summary>
[SupportedOSPlatform("windows")]
public class UserInfoViewModel : ObservableObject
{
    /// <summary>
    /// Frame navigation service for user information pages
    /// </summary>
    private NavigationService<UserInfoPageEnum> NavigationService;

    /// <summary>
    /// Private storage for user information data
    /// </summary>
    private OPUserInfo _UserInfo;

    /// <summary>
    /// Private storage for login status
    /// </summary>
    private LoginStatus _LoginState = LoginStatus.UnLogin;

    /// <summary>
    /// Interval of the periodic user info check in milliseconds
    /// </summary>
    private readonly int user_checktime = 300000;

    /// <summary>
    /// The interval timer and the handler for HTTP errors are set up once, when the view model is
    /// constructed.
    /// </summary>
    public UserInfoViewModel()
    {
        // Initialize command bindings and background services
        {
            ShowLoginWinCommand = new RelayCommand(ShowLoginWin);
            CheckUserRealAuthCommand = new RelayCommand(UserHeadCheckRealAuth);

            // This is a one-shot timer that the handler restarts when it finishes, so ticks never
            // overlap. Each check starts 300000 ms (5 minutes) after the previous handler returns.
            System.Timers.Timer check_user = new System.Timers.Timer(user_checktime);
            check_user.AutoReset = false;
            check_user.Elapsed += new System.Timers.ElapsedEventHandler((o, r) =>
            {
                // The empty catch lets the restart below still run. Without it, one exception
                // would end the periodic check for good.
                try
                {
                    // Only a fully logged-in session is refreshed; Logging and UnLogin are
                    // skipped. Passing false means a failed periodic check never logs the user
                    // out.
                    if (LoginState == LoginStatus.Login)
                    {
                        CheckUserInfoAsync(false);
                    }
                }
                catch
                {
                }
                // The restart is reached on every tick, whatever the login state.
                check_user.Start();
            });
            check_user.Start();

            // Only a 401 on the user-info check path triggers a token refresh. A 401 on any other
            // path is ignored here.
            OPNetBase.HttpErrorEvent += new OPNetBase.HttpError(e =>
            {
                if (e.StatusCode == HttpStatusCode.Unauthorized &&
                    e.Path == "/pcapi/user/check-user-info")
                {
                    Task.Factory.StartNew(() =>
                    {
                        var rtoken_api = new NetRefreshToken();
                        rtoken_api.Fire();

                        return rtoken_api;
                    }).ContinueWith(rest =>
                    {
                        // Response code 3 from the refresh is treated as an invalid token and ends
                        // the session. Any other code leaves the state unchanged.
                        if (rest.Result?.OPRes?.Code == 3)
                        {
                            Log.Logger.Information("token invalid");
                            TokenInvalidShow();
                        }
                    });
                }
            });
        }
    }

    /// <summary>
    /// Handles token invalidation by logging out user and displaying notification
    /// Clears user information and shows error message to user
    /// </summary>
    private void TokenInvalidShow()
    {
        // LogOut gets no login window and no message, so the toast below is the only notice the
        // user sees.
        LogOut(true, "", false);
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            Toast.Show("登录失效请重新登录",
                       WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
        });
    }

    /// <summary>
    /// Public property to access user information
    /// </summary>
    public OPUserInfo UserInfo
    {
        get { return _UserInfo; }
        private set { SetProperty(ref _UserInfo, value); }
    }

    /// <summary>
    /// Public property to access and modify login status
    /// </summary>
    public LoginStatus LoginState { get => _LoginState; set => SetProperty(ref _LoginState, value); }

    /// <summary>
    /// Command for displaying login window
    /// </summary>
    public ICommand ShowLoginWinCommand { get; set; }

    /// <summary>
    /// Command for checking user real-name authentication status
    /// </summary>
    public ICommand CheckUserRealAuthCommand { get; set; }

    /// <summary>
    /// Shows user information window with operation logging
    /// </summary>
    private void ShowLoginWin()
    {
        #region BI
        // UserInfo is null here when nobody is logged in.
        OPLogHelper.PostOpLog(new ClickButtonEvent(new(BIAppPage.setting, BIShowWindowType.PopUp, BIControlType.Picmap, BIControlFunType.user_infomation)), ViewModelLocator.UserInfoVM?.UserInfo);
        OPLogHelper.PostOpLog(new DialogShowEvent(new(BIAppPage.setting, BIShowWindowType.logIn, BIDialogType.log_in_window)), ViewModelLocator.UserInfoVM?.UserInfo);
        #endregion

        // This marshals to the UI thread because LogOut reaches this method from Task.Run.
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain)?.WinShow();
            WindowManagementHelper.WinShow<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister, WindowsResources.AccelerMain);
        });
    }

    /// <summary>
    /// Converts user info page enum to string
    /// </summary>
    /// <param name="status">User info page status enum</param>
    /// <returns>String description of the status</returns>
    private string EnumConverter(UserInfoPageEnum status)
    {
        return status.GetDescription();
    }

    /// <summary>
    /// Initializes user view model and navigation
    /// </summary>
    public void init()
    {
        // Pages are keyed by the enum's description, so navigation must use the same
        // EnumConverter.
        NavigationService = new NavigationService<UserInfoPageEnum>("UserInfoFrame");

        NavigationService.ConfigurePage(EnumConverter(UserInfoPageEnum.UnLogin), new Uri("../OPPage/UserNoLoginStatePage.xaml", UriKind.Relative));
        NavigationService.ConfigurePage(EnumConverter(UserInfoPageEnum.Login), new Uri("../OPPage/UserLoginStatePage.xaml", UriKind.Relative));
        // The view starts on the logged-out page and switches only after SetUserInfo succeeds.
        NavigationService.NavigateTo(EnumConverter(UserInfoPageEnum.UnLogin));

        #region 自动登录初始化
        if (ViewModelLocator.AppSettingVM.AutoLogin)
        {
            // This runs in the background with logout true, so a failed auto-login clears the
            // token. Passing first as true sets Logging and refreshes the token before the
            // request.
            CheckUserInfoAsync(true, true, true);
        }
        #endregion
    }

    /// <summary>
    /// Command handler for checking real-name authentication from user head
    /// </summary>
    private void UserHeadCheckRealAuth()
    {
        CheckUserRealAuth();
    }

    /// <summary>
    /// Checks and verifies user's real-name authentication status
    /// </summary>
    /// <returns>True if user is authenticated, false otherwise</returns>
    public bool CheckUserRealAuth()
    {
        // while the auto-login runs (Logging) there is no user yet
        if (!CheckUserLoginStatus() || UserInfo == null)
        {
            return false;
        }

        // An IsAdult of 0 opens the verification window and returns false, so the caller stops.
        if (UserInfo.IsAdult == 0)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WindowManagementHelper.WinShow<OPWIN.RealNameAuthWindow>(WindowsResources.RealNameAuth, WindowsResources.AccelerMain);
            });

            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks the current login status of the user
    /// </summary>
    /// <returns>True if user is logged in, false otherwise</returns>
    public bool CheckUserLoginStatus()
    {
        // Only UnLogin counts as logged out; Logging counts as logged in, which is why callers
        // also check for a null UserInfo. LogOut runs with its defaults here, so the login window
        // is shown.
        if (LoginState == LoginStatus.UnLogin)
        {
            LogOut();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Asynchronously checks and refreshes user information
    /// </summary>
    /// <param name="logout">Whether to logout if check fails</param>
    /// <param name="first">Whether this is the first check</param>
    /// <param name="auto_login">Whether this is an auto login attempt</param>
    public void CheckUserInfoAsync(bool logout, bool first = false, bool auto_login = false)
    {
        // This is fire-and-forget; exceptions from CheckUserInfo never reach the caller.
        Task.Run(() =>
        {
            CheckUserInfo(logout, first, auto_login);
        });
    }

    /// <summary>
    /// Core method for checking and refreshing user information
    /// </summary>
    /// <param name="logout">Whether to logout if check fails</param>
    /// <param name="first">Whether this is the first check</param>
    /// <param name="auto_login">Whether this is an auto login attempt</param>
    public void CheckUserInfo(bool logout, bool first = false, bool auto_login = false)
    {
        if (first)
        {
            // LoginState is set on the worker thread here, while the other paths in this method
            // marshal to the UI thread.
            LoginState = LoginStatus.Logging;

            // The refresh is tried only when a non-blank token is stored. Otherwise the
            // OPNetBase.Token check below decides.
            if (OPNetGlobalSetting.MK.TryGetString("token", out var token) && !string.IsNullOrWhiteSpace(token))
            {
                var rtoken_api = new NetRefreshToken();
                rtoken_api.Fire();
                // Any code other than 1 marks UnLogin, but the user-info request still runs unless
                // the code is 3.
                if (rtoken_api.OPRes?.Code != 1)   //不合法登录状态
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        LoginState = LoginStatus.UnLogin;
                    });
                }

                if (rtoken_api.OPRes?.Code == 3)
                {
                    Log.Logger.Information("first token invalid");
                    TokenInvalidShow();
                    return;
                }
            }

        }

        // With no token, the state is marked UnLogin and the method returns without calling
        // LogOut. No window or toast appears, even when logout is true.
        if (string.IsNullOrEmpty(OPNetBase.Token))
        {
            LoginState = LoginStatus.UnLogin;
            return;
        }

        // This report is posted before the request. The report flag is cleared only after the
        // request, so this event may be posted again on a later call.
        if (auto_login && AppHelper.IsNeedReportAutoLogin())
        {
            OPLogHelper.PostOpLog(new LoginDradeVoEvent(false, "自动登录", "",
                                                        true, true,
                                                        BILoginStatusType.login_success.GetDescription()));
        }

        var uiapi = new NetGetUserInfo();
        uiapi.Fire();

        if (uiapi == null)
        {
            return;
        }

        // A failed response and a successful one whose code is not 1 both fall through to the
        // logout step. Only the failed response is logged.
        if (uiapi.CurrentRespose?.IsSuccessful ?? false)
        {
            if (uiapi.OPRes?.Code == 1)
            {
                SetUserInfo(uiapi.UserInfo, auto_login);

                // The flag is cleared before posting, so later checks do not report auto-login
                // again.
                if (auto_login && AppHelper.IsNeedReportAutoLogin())
                {
                    AppHelper.SetReportAutoLoginStatus(false);
                    OPLogHelper.PostOpLog(new LoginDradeVoEvent(false, "自动登录", "",
                                                                true, true),
                                                                      ViewModelLocator.UserInfoVM.UserInfo);
                }

                return;
            }
        }
        else
        {
            var errmsg = "";
            // The error text is chosen in this order: HTTP status, then network status, then the
            // service message.
            if (uiapi.CurrentRespose.StatusCode != HttpStatusCode.OK)
            {
                errmsg = $"http err code:{(int)uiapi.CurrentRespose.StatusCode} {uiapi.CurrentRespose.StatusCode}";
                Log.Logger.Information(errmsg);
            }
            else if (uiapi.WebExceptionStatusCode != WebExceptionStatus.Success)
            {
                errmsg = $"network err code:{(int)uiapi.WebExceptionStatusCode} {uiapi.WebExceptionStatusCode}";
                Log.Logger.Information(errmsg);
            }
            else
            {
                errmsg = "op err :" + uiapi.OPRes?.Msg;
                Log.Logger.Information(errmsg);
            }

            if (auto_login && AppHelper.IsNeedReportAutoLogin())
            {
                AppHelper.SetReportAutoLoginStatus(false);
                OPLogHelper.PostOpLog(new LoginDradeVoEvent(false, "自动登录", errmsg,
                                                            false, true),
                                                                  ViewModelLocator.UserInfoVM.UserInfo);
            }
        }

        // Every failure path reaches this point, including a successful HTTP response with a code
        // other than 1.
        if (logout)
        {
            LogOut(true, "登录失效请重新登录。");
        }
    }

    /// <summary>
    /// Navigates to specified user info page
    /// </summary>
    /// <param name="page">Target page to navigate to</param>
    private void JumpPage(UserInfoPageEnum page)
    {
        // Navigation is marshalled to the UI thread because callers run on worker threads.
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            NavigationService.NavigateTo(EnumConverter(page));
        });
    }

    /// <summary>
    /// Sets user information and updates login state
    /// </summary>
    /// <param name="userInfo">User information to set</param>
    /// <param name="login">Whether this is a new login (affects history reporting)</param>
    public void SetUserInfo(OPUserInfo userInfo, bool login)
    {
        // The adult status is merged from the cache first, so UserInfo is already adjusted when
        // the Login state change notifies bindings.
        UserInfo = GetUserLocalCache(userInfo);
        LoginState = LoginStatus.Login;
        JumpPage(UserInfoPageEnum.Login);

        ViewModelLocator.UserMsgBoxVM.GetLocalUserMsgId();

        if (login)
        {
            // HistoryPage must be non-empty here, because Last() throws on an empty sequence.
            var front = ViewModelLocator.UserMainPageVM.HistoryPage.Last();
            OPLogHelper.PostOpLog(new PageViewEvent(new()
            {
                front_page = front.GetBIPage(),
                current_page = ViewModelLocator.MainVM.CurrentPage.GetBIPage(),
                enter_way = BIPageEnterWay.loggin_success,
            }), ViewModelLocator.UserInfoVM?.UserInfo);
        }
    }

    /// <summary>
    /// Current local user information cache
    /// </summary>
    private LocalUserInfo CurrentLocalUserInfo { get; set; }

    /// <summary>
    /// Gets user information from local cache and merges with current data
    /// </summary>
    /// <param name="userInfo">User information to cache</param>
    /// <returns>User information with cached adult status</returns>
    private OPUserInfo GetUserLocalCache(OPUserInfo userInfo)
    {
        try
        {
            // When the server returns 0 but the same Rid is cached in memory, IsAdult is forced to
            // 1 without reading storage. Example: cached Rid 42 and server Rid 42 with IsAdult 0
            // gives 1.
            if (userInfo.IsAdult == 0)        //刷新invite code后会变的情况cache adult
            {
                if (CurrentLocalUserInfo?.Rid == userInfo.Rid)
                {
                    userInfo.IsAdult = 1;
                    Log.Logger.Information($"get current cache loacl user adult status->{CurrentLocalUserInfo.IsAdult}");
                    return userInfo;
                }
            }

            // The entry is keyed by the Rid as a string; the value is empty when no entry is
            // stored.
            var value = OPNetGlobalSetting.MK.GetStringOrDefault(userInfo.Rid.ToString(), "");
            // The cache is written only the first time an adult status of 1 is seen for a Rid
            // above 0. An existing entry is never overwritten.
            if (userInfo.IsAdult == 1 && value.IsNullOrWhiteSpace())
            {
                if (userInfo.Rid > 0)
                {
                    CurrentLocalUserInfo = new LocalUserInfo()
                    {
                        Rid = userInfo.Rid,
                        IsAdult = userInfo.IsAdult
                    };

                    OPNetGlobalSetting.MK.TrySet(userInfo.Rid.ToString(), CurrentLocalUserInfo.GetSerialization());
                    Log.Logger.Information($"set cache loacl user adult status->{CurrentLocalUserInfo.IsAdult}");
                }
            }
            else if (userInfo.IsAdult == 0 && !value.IsNullOrWhiteSpace())
            {
                CurrentLocalUserInfo = value.ScriptDeserialize<LocalUserInfo>();
                if (userInfo.Rid == CurrentLocalUserInfo.Rid && userInfo.IsAdult != 1)
                {
                    userInfo.IsAdult = 1;
                }

                Log.Logger.Information($"get cache loacl user adult status->{CurrentLocalUserInfo.IsAdult}");
            }

            return userInfo;
        }
        catch (Exception ex)
        {
            // On any exception the input is returned unchanged and the error is logged under the
            // method name.
            Log.Logger.Error(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        return userInfo;
    }

    /// <summary>
    /// Logs out the current user and performs cleanup
    /// </summary>
    /// <param name="showloginwin">Whether to show login window after logout</param>
    /// <param name="msg">Message to display to user</param>
    /// <param name="clear_userinfo">Whether to clear cached user information</param>
    public void LogOut(bool showloginwin = true, string msg = "", bool clear_userinfo = false)
    {
        // The whole logout runs on the UI thread.
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            LoginState = LoginStatus.UnLogin;
            UserInfo = null;
            CurrentLocalUserInfo = null;
            JumpPage(UserInfoPageEnum.UnLogin);
            // The token is always cleared; stored user info is cleared only when clear_userinfo is
            // true.
            OPNetGlobalSetting.ClearToken();
            if (clear_userinfo)
            {
                OPNetGlobalSetting.ClearLocalUserInfo();
            }

            // A running acceleration is stopped, tagged with the logout action type.
            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
            {
                ViewModelLocator.AccServiceVM.Stop(new()
                {
                    current_page = BusinessObjectConverters.GetCurrentPage().GetBIPage(),
                    action_type = BIAccActionType.logout.GetDescription()
                });
            }

            if (ViewModelLocator.UserMsgBoxVM.UserMessages?.Count > 0)
            {
                ViewModelLocator.UserMsgBoxVM.ClearMsg();
            }

            if (showloginwin)
            {
                // ShowLoginWin marshals back to the UI thread itself. Task.Run starts it from a
                // pool thread instead of calling it inside this UI callback.
                Task.Run(() =>
                {
                    ShowLoginWin();
                });
            }

            if (!msg.IsNullOrWhiteSpace())
            {
                Toast.Show(msg, WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
            }
        });
    }
}
