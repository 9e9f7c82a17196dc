using System;

namespace accelerlib.NetService.Enum
{
    /// <summary>
    /// 游戏反馈页面类型
    /// </summary>
    public enum GameFeedBackType
    {
        /// <summary>
        /// 游戏首页
        /// </summary>
        GameAcc = 1,

        /// <summary>
        /// 游戏搜索页面
        /// </summary>
        GameSearch = 2,

        加速反馈 = GameAcc,

        游戏搜索 = GameSearch
    }
}
