/*
 * Holds shared commands as static settable properties. Each is null until some code assigns it,
 * and no change event is raised when one is replaced.
 */
using CommunityToolkit.Mvvm.Input;

namespace welrario.UI.Command
{
    public static class CustomCommands
    {
        public static RelayCommand<object> ConsolePlatformMenuItemCommand { get; set; }
        public static RelayCommand<object> AddGameChengedCommand { get; set; }
        public static RelayCommand<object> SystemMenuCommand { get; set; }
        /// <summary>
        /// 复制当前账号的CODE
        /// </summary>
        public static RelayCommand<object> CopyCurrentCodeCommand { get; set; }
    }
}
