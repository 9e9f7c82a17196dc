using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using welrario.Model;
using welrario.Model.Enum;
using welrario.UI.OFrame;

using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace welrario.MVVM;


/// <summary>
/// Description: ViewModel for user login and registration windows
/// Manages the login and registration process including page navigation,
/// user credentials, WeChat login integration, and user agreement handling.
/// </summary>
public class UserLoginRegisterViewModel : ObservableObject
{
    /// <summary>
    /// Navigation service for switching between login and registration pages
    /// </summary>
    private NavigationService<UserInfoPageEnum> NavigationService;

    /// <summary>
    /// Command to close the login/register window
    /// </summary>
    public ICommand WinCloseCommand { get; set; }
    
    /// <summary>
    /// Command to handle window loaded event
    /// </summary>
    public ICommand WinLoadedCommand { get; set; }

    /// <summary>
    /// Command to jump to user agreement page
    /// </summary>
    public ICommand JumpUserAgreementCommand { get; set; }

    /// <summary>
    /// WeChat user information for bind operation
    /// </summary>
    public OPUserInfo WeChatBindUserInfo { get; private set; }

    public UserLoginRegisterViewModel()
    {
        WinLoadedCommand = new RelayCommand<object>(WinLoaded);
        WinCloseCommand = new RelayCommand<object>(WinClosed);
        JumpUserAgreementCommand = new RelayCommand(JumpUserAgreement);
    }

    /// <summary>
    /// Opens user agreement page in default browser
    /// </summary>
    private void JumpUserAgreement()
    {
        // The URL is passed to explorer.exe, which hands it to the default browser.
        Process.Start("explorer.exe", "https://www.dradevo.example/about/");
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
    /// Sets WeChat user information for bind operation
    /// </summary>
    /// <param name="userInfo">WeChat user information to set</param>
    public void SetWeChatBindUserInfo(OPUserInfo userInfo)
    {
        WeChatBindUserInfo = userInfo;
    }

    /// <summary>
    /// Jumps to specified page in login/register navigation
    /// </summary>
    /// <param name="page">Target page to navigate to</param>
    public void JumpPage(UserInfoPageEnum page)
    {
        // NavigationService is created in init, so calling JumpPage before init throws
        // NullReferenceException.
        NavigationService.NavigateTo(EnumConverter(page));

        BILoginMode bimode = BILoginMode.None;
        bool register = false;

        // Only Register and WeChatLogin post an event; Login and WeChatBind navigate without one.
        switch (page)
        {
            case UserInfoPageEnum.Register:
                bimode = BILoginMode.registe;
                register = true;
                break;
            case UserInfoPageEnum.WeChatLogin:
                bimode = BILoginMode.weChat;
                break;
            default:
                break;
        }

        if (bimode != BILoginMode.None)
        {
            // The register flag is true only for the Register page.
            OPLogHelper.PostOpLog(new LoginDradeVoEvent(register, bimode.GetDescription(), "", true, false, BILoginStatusType.login_success.GetDescription()));
        }
    }

    /// <summary>
    /// Saves user credentials and information to local storage
    /// </summary>
    /// <param name="userid">User ID</param>
    /// <param name="pw">User password</param>
    /// <param name="rid">User RID</param>
    public void SaveUserIDPW(string userid = "", string pw = "", int rid = 0)
    {
        // All three writes depend on userid, so nothing is stored when userid is blank, including
        // pw and rid.
        if (!string.IsNullOrWhiteSpace(userid))
        {
            OPNetGlobalSetting.MK.TrySet("user_id", userid);
        }

        if (!string.IsNullOrWhiteSpace(userid))
        {
            OPNetGlobalSetting.MK.TrySet("user_pw", pw);
        }

        if (!string.IsNullOrWhiteSpace(userid))
        {
            OPNetGlobalSetting.MK.TrySet("user_rid", rid);
        }
    }

    /// <summary>
    /// Saves user login information with optional password clearing
    /// </summary>
    /// <param name="userid">User ID</param>
    /// <param name="rid">User RID</param>
    /// <param name="clear_pw">Whether to clear stored password</param>
    public void SaveUserID(string userid = "", int rid = 0, bool clear_pw = false)
    {
        if (!string.IsNullOrWhiteSpace(userid))
        {
            OPNetGlobalSetting.MK.TrySet("user_id", userid);
        }

        if (!string.IsNullOrWhiteSpace(userid))
        {
            OPNetGlobalSetting.MK.TrySet("user_rid", rid);
        }

        // The password is blanked to an empty string rather than removed, and only when userid is
        // non-blank.
        if (clear_pw)
        {
            if (!string.IsNullOrWhiteSpace(userid))
            {
                OPNetGlobalSetting.MK.TrySet("user_pw", "");
            }
        }
    }

    /// <summary>
    /// Initializes view model and navigation pages
    /// </summary>
    public void init()
    {
        // The service is rebuilt on each window load, so every opening starts fresh at the Login
        // page.
        NavigationService = new NavigationService<UserInfoPageEnum>("LoginRegisterFrm");
        NavigationService.ConfigurePage(EnumConverter(UserInfoPageEnum.Register), new Uri("../OPPage/UserRegisterPage.xaml", UriKind.Relative));
        NavigationService.ConfigurePage(EnumConverter(UserInfoPageEnum.Login), new Uri("../OPPage/UserLoginPage.xaml", UriKind.Relative));
        NavigationService.ConfigurePage(EnumConverter(UserInfoPageEnum.WeChatLogin), new Uri("../OPPage/UserWeChatLogin.xaml", UriKind.Relative));
        NavigationService.ConfigurePage(EnumConverter(UserInfoPageEnum.WeChatBind), new Uri("../OPPage/WeChatBindPage.xaml", UriKind.Relative));

        // The initial jump goes through JumpPage with mode None, so no event is posted.
        JumpPage(UserInfoPageEnum.Login);
    }

    /// <summary>
    /// Handles window loaded event
    /// </summary>
    /// <param name="win">Window instance</param>
    private void WinLoaded(object win)
    {
        init();
    }

    /// <summary>
    /// Handles window closed event
    /// </summary>
    /// <param name="win">Window instance</param>
    private void WinClosed(object win)
    {
        // The window is closed through the window manager by its resource key.
        WindowManagementHelper.WinClose(WindowsResources.LoginRegister);
    }
}
