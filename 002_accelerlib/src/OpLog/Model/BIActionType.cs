using System.ComponentModel;

namespace accelerlib.OpLog.Model
{
    /// <summary>
    /// The values run from 0x0 to 0x9 with no gaps, and every value is set explicitly.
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
        gameacc_page_accbtn=0x9
    }

    /// <summary>
    /// None = 0 is the unset page, and the rest are numbered by position from 1. New pages go at
    /// the end so existing numbers stay fixed.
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
        GameAccPage_AccArea
    }

    /// <summary>
    /// Each setting comes as an open/close pair with explicit values from 0 to 3.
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
        close_exitapp=3
    }

    /// <summary>
    /// The values are explicit, from 0 to 2.
    /// </summary>
    public enum BIContentType
    {
        [Description("游戏活动")]
        game_activity=0,

        [Description("游戏卡片")]
        game_card=1,

        [Description("通知消息")]
        notice = 2
    }

    /// <summary>
    /// none = 0 carries an empty description, so reading its description yields empty text. The
    /// other members are numbered by position from 1.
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
        open_min_task_menu
    }

    /// <summary>
    /// Numbered by position from app_maygame = 0, so inserting a member shifts every later value.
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
        /// 0x13 is 19, one past mygamelibrary_addgame at 18, so the run has no gap. Adding a member
        /// above this line would give two members the value 19.
        /// </summary>
        [Description("最小化任务栏_退出")]
        min_logout_stop = 0x13,

        /// <summary>
        /// 0x14 is 20. The four members after this one take 21 to 24 by position.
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
        mygame_systemsetting_ok_button
    }

    /// <summary>
    /// '弹框类型
    /// dialog_win - 弹窗
    /// toast - toast
    /// </summary>
    public enum BIDialogType
    {
        [Description("弹窗")]
        dialog_win,
        [Description("toast")]
        toast
    }

    /// <summary>
    /// Numbered by position with no "none" member, so the default value 0 is MyGamePage_GameList, a
    /// real site.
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
        AccPage
    }

    /// <summary>
    /// 游戏获取方式
    /// </summary>
    public enum BIGameAcquisitionType
    {
        [Description("PC自动扫描")]
        PC_Auto_Scan,

        [Description("PC手动扫描")]
        PC_Scan
    }

    /// <summary>
    /// Pc_Scan_Start is 5, placed after the install values. Numeric order therefore does not follow
    /// the order in which scanning and installing happen.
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

        [Description("PC扫描开始")]
        Pc_Scan_Start
    }
}
