using System;

namespace accelerlib.NetService.Enum;

/// <summary>
/// Numbered by position from hot_game = 0, so add new tabs only at the end.
/// </summary>
public enum GameTabType
{
    /// <summary>
    /// 最热
    /// </summary>
    hot_game = 0,
    /// <summary>      
    /// 限免
    /// </summary>
    free_game,
    /// <summary>
    /// 新上线
    /// </summary>
    new_game,
    /// <summary>
    /// 下载中
    /// </summary>
    down_game,
    /// <summary>
    /// 国内
    /// </summary>
    inland_game,
    /// <summary>
    /// 平台/应用
    /// </summary>
    platform_game,

    // Names the client uses; NONE is the tab of a platform tag (the platform list).
    HOT = hot_game,

    FREE = free_game,

    NEW = new_game,

    DOWN = down_game,

    INLAND = inland_game,

    NONE = platform_game
}
