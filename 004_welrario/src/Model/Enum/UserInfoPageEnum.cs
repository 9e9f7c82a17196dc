using System.ComponentModel;

namespace welrario.Model.Enum
{
    /// <summary>
    /// Pages of the user-info frame and of the login window's frame. Each description is the page's
    /// route key for NavigationService.
    /// </summary>
    public enum UserInfoPageEnum
    {
        [Description("unlogin")]
        UnLogin = 0,
        [Description("login")]
        Login,
        [Description("register")]
        Register,
        [Description("wechat_login")]
        WeChatLogin,
        [Description("wechat_bind")]
        WeChatBind,
    }
}
