/*
 * Collects one string key per application window in static fields; the class keeps no instance
 * state and its constructor does nothing.
 */
using System;

namespace welrario.Model
{
    class WindowsResources
    {
        public WindowsResources()
        {
        }

        /// <summary>
        /// These are public static fields, not constants, so any code can reassign a key at runtime
        /// and every later reader sees the new value instead of the literal written here.
        /// </summary>
        public static String AccelerMain = "accelermain_win";
        public static String GameSearch = "game_search_win";
        public static String LoginRegister = "login_register_win";
        public static String AppFeedBack = "app_feedback_win";
        public static String RealNameAuth = "realnameauth_win";
        public static String NodeSelectWin = "node_select_win";
        public static String MsgWin = "msg_win";
        public static String SetGamePathWin = "set_game_path_win";
        public static String AppSettingWin = "app_setting_win";
        public static String AboutusWin = "aboutus_win";
        public static String DebugAppWin = "debug_app_win";
        public static String ExchangeWin = "exchange_win";
        public static String InvitationCodeWin = "invitation_code_win";
        public static String NetworkFixWin = "networkfix_win";
        public static String SuperSettingWin = "super_setting_win";
        public static String CustomerServiceCenterWin = "customer_service_center_win";
        public static String UserMessageWin = "user_message_win";
    }
}
