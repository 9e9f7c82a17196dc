using System.ComponentModel;

namespace welrario.Model.Enum
{
    /// <summary>
    /// Pages of the main window's frame and of UserMainPage's inner frame. Each description is the
    /// page's route key for NavigationService; LocalGame is 0, the inner frame's first page.
    /// </summary>
    public enum MainPageEnum
    {
        [Description("local_game")]
        LocalGame = 0,
        [Description("user_main_page")]
        UserMainPage,
        [Description("game_list")]
        GameList,
        [Description("game_search")]
        GameSearch,
        [Description("current_acc")]
        CurrentAcc,
        [Description("user_games_library")]
        UserGamesLibrary,
    }
}
