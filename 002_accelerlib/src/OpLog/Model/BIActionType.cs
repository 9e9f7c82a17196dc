/*
 * Analytics enums that record what happened, where, and through which control, with each member
 * carrying a Description text. Most enums end with alias members that reuse an earlier value and
 * repeat its description, so either name yields the same number and text. A member without an
 * explicit value takes the previous member's value plus one. That is why a new member placed after
 * an alias block needs an explicit number, and why inserting a member in the middle shifts every
 * later implicit value.
 */
using System.ComponentModel;

namespace accelerlib.OpLog.Model
{
    /// <summary>
    /// Actions that start, stop or switch acceleration, with explicit values from 0x0 to 0xA.
    /// </summary>
    public enum BIAccActionType
    {
        [Description("游戏卡片_加速火箭")]
        game_card_rocket = 0x0,

        [Description("游戏卡片_节点选择弹窗_节点tab_立即加速")]
        game_card_nodewin_tab = 0x1,

        [Description("游戏加速页_节点选择弹窗_节点tab_立即加速")]
        game_page_nodewin_tab = 0x2,

        [Description("菜单栏_退出登录")]
        menubar_logout_stop = 0x3,

        [Description("菜单栏_关闭应用")]
        menubar_close_app_stop = 0x4,

        [Description("最小化任务栏_停止加速")]
        minbar_stop=0x5,

        [Description("最小化任务栏_退出")]
        min_logout_stop =0x6,

        [Description("游戏卡片_停止加速")]
        gamecard_stop=0x7,

        [Description("游戏加速页_停止加速")]
        gameacc_page_stop=0x8,

        [Description("游戏加速页_一键启动")]
        gameacc_page_accbtn=0x9,

        /// <summary>
        /// UserClose, AppExit and logout alias the menu close (4), tray exit (6) and menu logout
        /// (3) actions.
        /// </summary>
        [Description("菜单栏_关闭应用")]
        UserClose = menubar_close_app_stop,

        [Description("最小化任务栏_退出")]
        AppExit = min_logout_stop,

        [Description("菜单栏_退出登录")]
        logout = menubar_logout_stop,

        /// <summary>
        /// Of the three stop actions (5, 7 and 8), this alias picks the acceleration page's one, 8.
        /// </summary>
        [Description("游戏加速页_停止加速")]
        停止加速 = gameacc_page_stop,

        /// <summary>
        /// The starting alias points to the card's node-dialog action, value 1, not the
        /// acceleration page's, value 2.
        /// </summary>
        [Description("游戏卡片_节点选择弹窗_节点tab_立即加速")]
        开始加速 = game_card_nodewin_tab,

        [Description("游戏卡片_加速火箭")]
        START_TO_ACCELERATE = game_card_rocket,

        /// <summary>
        /// The explicit 0xA is needed because implicit numbering would give START_TO_ACCELERATE + 1
        /// = 1, colliding with game_card_nodewin_tab.
        /// </summary>
        [Description("切换游戏")]
        SWITCH_GAME = 0xA
    }

    /// <summary>
    /// Pages. The implicit sequence runs from None = 0 to GameAccPage_AccArea = 14, then come the
    /// aliases, then four more pages starting at 15.
    /// </summary>
    public enum BIAppPage
    {
        [Description("默认")]
        None=0,

        [Description("应用首页")]
        AppMainPage,

        [Description("密码登录页")]
        PwLoginPage,

        [Description("短信登录页")]
        SMSLoginPage,

        [Description("身份验证页")]
        VerifyIdentityPage,

        [Description("账号注册页")]
        RegisterPage,

        [Description("微信绑定页")]
        WechatBindingPage,

        [Description("微信登录页")]
        WechatLoginPage,

        [Description("搜索结果页")]
        GameSearchPage,

        [Description("我的游戏页")]
        MyGamePage,

        [Description("我的游戏游戏库页")]
        MyGameLibraryPage,

        [Description("游戏列表页")]
        GameListPage,

        [Description("游戏加速页")]
        GameAccPage,

        [Description("我的消息页")]
        UserMsgBoxPage,

        [Description("游戏加速页_加速器区域")]
        GameAccPage_AccArea,

        /// <summary>
        /// Each alias takes its target's value and description, so PAGE_USER_HOME, index and
        /// AppMainPage are all 1.
        /// </summary>
        [Description("应用首页")]
        PAGE_USER_HOME = AppMainPage,

        [Description("应用首页")]
        index = AppMainPage,

        [Description("搜索结果页")]
        PG_GAME_SEARCH = GameSearchPage,

        [Description("我的游戏页")]
        LOCAL_INSTALLED_GAME_PAGE = MyGamePage,

        [Description("我的游戏游戏库页")]
        USER_LIBRARY_PAGE = MyGameLibraryPage,

        [Description("游戏列表页")]
        GAMELIST_PAGE = GameListPage,

        /// <summary>
        /// Two aliases share GameListPage's value 11 and its description.
        /// </summary>
        [Description("游戏列表页")]
        _6_3_网游大厅_精选_分享 = GameListPage,

        [Description("密码登录页")]
        LoginPwd = PwLoginPage,

        [Description("短信登录页")]
        LoginMessage = SMSLoginPage,

        /// <summary>
        /// Named for phone login but mapped to RegisterPage, value 5, with the registration page
        /// text.
        /// </summary>
        [Description("账号注册页")]
        页面_手机号登录 = RegisterPage,

        [Description("微信登录页")]
        页面_微信登录 = WechatLoginPage,

        [Description("微信绑定页")]
        UserWeChatBindPage = WechatBindingPage,

        [Description("我的消息页")]
        UserMessageWin = UserMsgBoxPage,

        /// <summary>
        /// Setting (capital S) equals VerifyIdentityPage, 4; the lower-case setting below is a
        /// separate value, 15.
        /// </summary>
        [Description("身份验证页")]
        Setting = VerifyIdentityPage,

        /// <summary>
        /// GameAccPage_AccArea + 1 gives 15. Left implicit, it would follow Setting and take 5,
        /// colliding with RegisterPage.
        /// </summary>
        [Description("设置")]
        setting = GameAccPage_AccArea + 1,

        /// <summary>
        /// Continues the sequence: tray is 16, AppSettingWin 17 and the my-games dialog page 18.
        /// </summary>
        [Description("任务栏托盘")]
        tray,

        [Description("系统设置弹窗")]
        AppSettingWin,

        [Description("我的游戏页_弹窗")]
        LOCAL_INSTALLED_GAME_DIALOG_PAGE
    }

    /// <summary>
    /// App setting changes, with values 0 to 3.
    /// </summary>
    public enum BIAppSettingConfigType
    {
        [Description("开启自动启动")]
        open_auto_startup = 0,

        [Description("关闭自动启动")]
        close_auto_startup =1,

        [Description("关闭应用时退出主程序")]
        open_exitapp = 2,

        [Description("关闭应用时最小化到任务栏")]
        close_exitapp=3,

        [Description("开启自动启动")]
        SKBootService_On = open_auto_startup,

        [Description("关闭自动启动")]
        SKBootService_Off = close_auto_startup,

        /// <summary>
        /// The tray switch maps the opposite way to the exit names: SkstartTray_On is
        /// close_exitapp, 3, which minimises to the tray, and SkstartTray_Off is open_exitapp, 2.
        /// </summary>
        [Description("关闭应用时最小化到任务栏")]
        SkstartTray_On = close_exitapp,

        [Description("关闭应用时退出主程序")]
        SkstartTray_Off = open_exitapp
    }

    /// <summary>
    /// Kinds of content shown; GAME aliases game_card, 1.
    /// </summary>
    public enum BIContentType
    {
        [Description("游戏活动")]
        game_activity=0,

        [Description("游戏卡片")]
        game_card=1,

        [Description("通知消息")]
        notice = 2,

        [Description("游戏卡片")]
        GAME = game_card
    }

    /// <summary>
    /// Control functions run in sequence from none = 0 to open_min_task_menu = 14, then come the
    /// aliases, then three more starting at 15.
    /// </summary>
    public enum BIControlFunType
    {
        [Description("")]
        none=0,

        [Description("进入我的游戏页")]
        jump_mygamepage,

        [Description("进入游戏列表页")]
        jump_gamelistpage,

        [Description("进入密码登录页")]
        jump_loginpage,

        [Description("输入姓名")]
        input_name,

        [Description("输入身份证号码")]
        input_id_code,

        [Description("提交实名认证")]
        submit_real_name,

        [Description("点击搜索框")]
        click_search,

        [Description("进入我的消息源")]
        jump_mymsgpage,

        [Description("打开菜单栏")]
        open_menu,

        [Description("最小化任务栏")]
        taskbar_min,

        [Description("关闭应用程序")]
        close_app,

        [Description("打开停止加速提示弹窗")]
        show_stop_acc_showwin,

        [Description("打开应用首页")]
        show_app_main_page,

        [Description("打开最小化任务栏")]
        open_min_task_menu,

        [Description("进入我的游戏页")]
        fun_userHome = jump_mygamepage,

        [Description("进入游戏列表页")]
        fun_gameList = jump_gamelistpage,

        [Description("打开菜单栏")]
        fun_menuIcon = open_menu,

        [Description("最小化任务栏")]
        fun_minimize = taskbar_min,

        /// <summary>
        /// Aliases can stack: fun_outerCloseExitApp and close are both 11, and fun_notifyIconShow
        /// and active are both 13.
        /// </summary>
        [Description("关闭应用程序")]
        fun_outerCloseExitApp = close_app,

        [Description("关闭应用程序")]
        close = close_app,

        [Description("打开停止加速提示弹窗")]
        fun_closeAccelerDialog = show_stop_acc_showwin,

        [Description("打开应用首页")]
        fun_notifyIconShow = show_app_main_page,

        [Description("打开应用首页")]
        active = show_app_main_page,

        [Description("输入姓名")]
        RealNameAuth_AuthName = input_name,

        [Description("输入身份证号码")]
        RealNameAuth_AuthNumber = input_id_code,

        [Description("提交实名认证")]
        RealNameAuth_AuthOk = submit_real_name,

        /// <summary>
        /// ClickWindow shares value 0 and the empty description with none.
        /// </summary>
        [Description("")]
        ClickWindow = none,

        /// <summary>
        /// open_min_task_menu + 1 gives 15. Left implicit, it would follow ClickWindow and take 1,
        /// colliding with jump_mygamepage. fun_snackBarShow and user_infomation follow as 16 and
        /// 17.
        /// </summary>
        [Description("窗口获得焦点")]
        fun_minimizeGood = open_min_task_menu + 1,

        [Description("显示消息条")]
        fun_snackBarShow,

        [Description("打开用户信息")]
        user_infomation
    }

    /// <summary>
    /// Controls, numbered implicitly from app_maygame = 0 up to mygamelibrary_addgame = 18, then
    /// pinned in hex.
    /// </summary>
    public enum BIControlType
    {
        [Description("应用首页_我的游戏")]
        app_maygame=0,

        [Description("应用首页_游戏列表")]
        app_gamelist,

        [Description("应用首页_登录注册")]
        app_login,

        [Description("应用首页_搜索框")]
        app_search,

        [Description("应用首页_最小化")]
        app_min_window,

        [Description("应用首页_关闭应用")]
        app_close_window,

        [Description("应用首页_消息中心")]
        app_msg_center,

        [Description("实名认证实_实名认证弹窗_输入姓名")]
        app_realname_realwindow_inputname,

        [Description("实名认证_实名认证弹窗_输入身份证号码")]
        app_realname__realwindow_inputcode,

        [Description("实名认证_实名认证弹窗_提交")]
        app_realname__realwindow_submit,

        [Description("应用首页_菜单栏")]
        app_menu,

        [Description("最小化任务栏_左键")]
        app_notify_lefu_btn,

        [Description("最小化任务栏_右键")]
        app_notify_right_btn,

        [Description("最小化任务栏_显示主页")]
        app_notify_task_show_mainpage,

        [Description("最小化任务栏_停止加速")]
        app_notify_task_stop_acc,

        [Description("最小化任务栏_关闭应用")]
        app_notify_task_close_app,

        [Description("我的游戏页_添加游戏")]
        mygame_addgame,

        [Description("我的游戏页_我的游戏库")]
        mygame_mygamelibrary,

        [Description("我的游戏库页_添加游戏")]
        mygamelibrary_addgame,

        /// <summary>
        /// 0x13 is 19, the same value the sequence would have given after mygamelibrary_addgame,
        /// 18.
        /// </summary>
        [Description("最小化任务栏_退出")]
        min_logout_stop = 0x13,

        /// <summary>
        /// 0x14 is 20; the four settings controls that follow run from 21 to 24.
        /// </summary>
        [Description("我的游戏页_系统设置弹窗_开启开机自启动")]
        mygame_systemsetting_open_auto_startup=0x14,

        [Description("我的游戏页_系统设置弹窗_关闭开机自启动")]
        mygame_systemsetting_close_auto_startup,

        [Description("我的游戏页_系统设置弹窗_关闭应用时退出主程序")]
        mygame_systemsetting_open_closebutton_exitapp,

        [Description("我的游戏页_系统设置弹窗_关闭应用时最小化到任务栏")]
        mygame_systemsetting_close_closebutton_exitapp,

        [Description("我的游戏页_系统设置弹窗_确定按钮")]
        mygame_systemsetting_ok_button,

        /// <summary>
        /// As in BIAppSettingConfigType, tray On maps to the minimise-on-close member, 23, and Off
        /// to the exit-on-close member, 22.
        /// </summary>
        [Description("我的游戏页_系统设置弹窗_关闭应用时最小化到任务栏")]
        SkstartTray_On = mygame_systemsetting_close_closebutton_exitapp,

        [Description("我的游戏页_系统设置弹窗_关闭应用时退出主程序")]
        SkstartTray_Off = mygame_systemsetting_open_closebutton_exitapp,

        [Description("我的游戏页_系统设置弹窗_开启开机自启动")]
        AppRebootStart_On = mygame_systemsetting_open_auto_startup,

        [Description("我的游戏页_系统设置弹窗_关闭开机自启动")]
        AppRebootStart_Off = mygame_systemsetting_close_auto_startup,

        [Description("我的游戏页_系统设置弹窗_确定按钮")]
        SettingChange = mygame_systemsetting_ok_button,

        [Description("应用首页_我的游戏")]
        UserHomeButton = app_maygame,

        [Description("应用首页_游戏列表")]
        GameListButton = app_gamelist,

        [Description("应用首页_菜单栏")]
        MenuIcon = app_menu,

        [Description("应用首页_最小化")]
        MinimizeButton = app_min_window,

        [Description("应用首页_关闭应用")]
        outerCloseButton = app_close_window,

        /// <summary>
        /// NotifyIcon and icon are both 11, the tray icon's left button.
        /// </summary>
        [Description("最小化任务栏_左键")]
        NotifyIcon = app_notify_lefu_btn,

        [Description("最小化任务栏_左键")]
        icon = app_notify_lefu_btn,

        [Description("最小化任务栏_右键")]
        menu = app_notify_right_btn,

        [Description("最小化任务栏_停止加速")]
        MenuIconDialogAcceling = app_notify_task_stop_acc,

        /// <summary>
        /// The real-name dialog's input, number and submit controls alias 7, 8 and 9.
        /// </summary>
        [Description("实名认证实_实名认证弹窗_输入姓名")]
        Input = app_realname_realwindow_inputname,

        [Description("实名认证_实名认证弹窗_输入身份证号码")]
        InputNumber = app_realname__realwindow_inputcode,

        [Description("实名认证_实名认证弹窗_提交")]
        Button = app_realname__realwindow_submit,

        /// <summary>
        /// mygame_systemsetting_ok_button + 1 gives 25. Left implicit, it would follow Button, 9,
        /// and take 10, colliding with app_menu. SnackBar and Picmap follow as 26 and 27.
        /// </summary>
        [Description("应用首页_窗口获得焦点")]
        MainWindowFocus = mygame_systemsetting_ok_button + 1,

        [Description("应用首页_消息条")]
        SnackBar,

        [Description("设置_用户头像")]
        Picmap
    }

    /// <summary>
    /// '弹框类型
    /// dialog_win - 弹窗
    /// toast - toast
    /// </summary>
    public enum BIDialogType
    {
        /// <summary>
        /// dialog_win is 0 and toast is 1; the three aliases below all share 0.
        /// </summary>
        [Description("弹窗")]
        dialog_win,
        [Description("toast")]
        toast,

        [Description("弹窗")]
        NOMAL = dialog_win,

        [Description("弹窗")]
        log_in_window = dialog_win,

        [Description("弹窗")]
        RealNameAuth = dialog_win,

        /// <summary>
        /// toast + 1 gives 2. Implicit numbering would follow RealNameAuth, 0, and take 1, which is
        /// the toast value.
        /// </summary>
        [Description("图片弹窗")]
        image = toast + 1
    }

    /// <summary>
    /// Exposure sites, all numbered implicitly, from 0 for the my-games list to 18 for the
    /// acceleration page, so each value depends on its position.
    /// </summary>
    public enum BIExposureSite
    {
        [Description("我的游戏页_游戏列表")]
        MyGamePage_GameList,

        [Description("我的游戏页_我的游戏库")]
        MyGamePage_MyGamelibrary,

        [Description("我的游戏页_官方活动")]
        MyGamePage_OfficialActivity,

        [Description("游戏列表页_热门tab")]
        GameList_Hot_Tab,

        [Description("游戏列表页_限免tab")]
        GameList_Free_Tab,

        [Description("游戏列表页_最新上线tab")]
        GameList_New_Tab,

        [Description("游戏列表页_平台/应用加速tab")]
        GameList_App_Tab,

        /// <summary>
        /// Platform tabs take values 7 to 15, in declaration order.
        /// </summary>
        [Description("游戏列表页_平台tab_steam")]
        GameList_Steam_Tab,

        [Description("游戏列表页_平台tab_origin")]
        GameList_Origin_Tab,

        [Description("游戏列表页_平台tab_nexoh")]
        GameList_Nexon_Tab,

        [Description("游戏列表页_平台tab_育碧")]
        GameList_UBI_Tab,

        [Description("游戏列表页_平台tab_R星")]
        GameList_RStart_Tab,

        [Description("游戏列表页_平台tab_微软")]
        GameList_MS_Tab,

        [Description("游戏列表页_平台tab_epic")]
        GameList_Epic_Tab,

        [Description("游戏列表页_平台tab_暴雪")]
        GameList_BZ_Tab,

        [Description("游戏列表页_平台tab_其他")]
        GameList_Other_Tab,

        [Description("搜索结果页")]
        GameSearch,

        [Description("应用首页_通知消息")]
        AppPage_MyNotice,

        [Description("游戏加速页")]
        AccPage,

        /// <summary>
        /// The aliases come last so they add no new values: 搜索 is 16, and both library names are 1.
        /// </summary>
        [Description("搜索结果页")]
        搜索 = GameSearch,

        [Description("我的游戏页_我的游戏库")]
        LIBRARY_LIST = MyGamePage_MyGamelibrary,

        [Description("我的游戏页_我的游戏库")]
        LIBRARY_SCROLL_LIST = MyGamePage_MyGamelibrary
    }

    /// <summary>
    /// 游戏获取方式
    /// </summary>
    public enum BIGameAcquisitionType
    {
        /// <summary>
        /// Acquisition: automatic scan is 0 and manual is 1; AUTO and MANUAL_SELECTED alias them.
        /// </summary>
        [Description("PC自动扫描")]
        PC_Auto_Scan,

        [Description("PC手动扫描")]
        PC_Scan,

        [Description("PC自动扫描")]
        AUTO = PC_Auto_Scan,

        [Description("PC手动扫描")]
        MANUAL_SELECTED = PC_Scan
    }

    /// <summary>
    /// Install and scan states; START, SUCCESS and FAIL alias the PC scan members.
    /// </summary>
    public enum BIGameInstallStatus
    {
        [Description("默认")]
        None = 0,

        [Description("PC扫描成功")]
        PC_Scan_Success,

        [Description("PC扫描失败")]
        PC_Scan_Failed,

        [Description("安装开始")]
        Install_Start,

        [Description("安装成功")]
        Install_Success,

        /// <summary>
        /// The values do not follow scan order: the scan start is 5, after success at 1 and failure
        /// at 2.
        /// </summary>
        [Description("PC扫描开始")]
        Pc_Scan_Start,

        [Description("PC扫描开始")]
        START = Pc_Scan_Start,

        [Description("PC扫描成功")]
        SUCCESS = PC_Scan_Success,

        [Description("PC扫描失败")]
        FAIL = PC_Scan_Failed
    }

    /// <summary>
    /// The window or dialog an analytics record happened in. Every member has its own value:
    /// the message box tells its dialogs apart by it.
    /// </summary>
    public enum BIShowWindowType
    {
        /// <summary>
        /// none is 0 with an empty text, and the rest count up to thirdlogin = 12; window, 1, and
        /// Window, 8, differ only by case and are distinct values.
        /// </summary>
        [Description("")]
        none = 0,

        [Description("窗口")]
        window,

        [Description("主窗口")]
        window_main,

        [Description("任务栏托盘弹窗")]
        window_tray_dialog,

        [Description("退出弹窗")]
        window_exit_dialog,

        [Description("按钮")]
        BUTTON,

        [Description("内嵌窗口")]
        EmbedWindow,

        [Description("弹出框")]
        PopUp,

        [Description("弹窗")]
        Window,

        [Description("登录弹窗")]
        logIn,

        [Description("推广码弹窗")]
        logincode,

        [Description("账号快速注册密码已修改弹框")]
        pwdacceleratednoopen,

        [Description("账号已注册弹窗")]
        thirdlogin
    }

    /// <summary>
    /// How a page was entered.
    /// </summary>
    public enum BIPageEnterWay
    {
        /// <summary>
        /// Entry ways 0 to 3, with FROM_LAUNCH as 3.
        /// </summary>
        [Description("自身")]
        self = 0,

        [Description("登录成功")]
        loggin_success,

        [Description("打开主窗口")]
        widow_main_open,

        [Description("启动应用")]
        FROM_LAUNCH
    }

    /// <summary>
    /// What a click on a game card does.
    /// </summary>
    public enum BIClickType
    {
        /// <summary>
        /// Card click: play is 0, uninstall is 1.
        /// </summary>
        [Description("播放游戏")]
        播放游戏 = 0,

        [Description("卸载")]
        UNINSTALL
    }

    /// <summary>
    /// Login mode; the descriptions are the login_type texts the login events send.
    /// </summary>
    public enum BILoginMode
    {
        /// <summary>
        /// None is 0 with an empty text; Pwd is 1, Msg 2, registe 3 and weChat 4.
        /// </summary>
        [Description("")]
        None = 0,

        [Description("密码登录")]
        Pwd,

        [Description("短信登录")]
        Msg,

        [Description("手机号注册")]
        registe,

        [Description("微信号登录")]
        weChat
    }

    public enum BILoginStatusType
    {
        /// <summary>
        /// Login status: normal is 0, success is 1.
        /// </summary>
        [Description("正常")]
        Normal = 0,

        [Description("登录成功")]
        login_success
    }

    /// <summary>
    /// Whether a game was started by the client itself or by the user's own path.
    /// </summary>
    public enum BIGameStartType
    {
        /// <summary>
        /// Official start is 0, private start is 1.
        /// </summary>
        [Description("官方启动")]
        官方启动 = 0,

        [Description("私人启动")]
        私人启动
    }

    /// <summary>
    /// How a game start went; no value is named yet.
    /// </summary>
    public enum BIGameStartSatusType
    {
    }
}
