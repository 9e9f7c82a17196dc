using System;
using System.Collections.Generic;
using System.Threading;

namespace accelerlib.GameLib.Core
{
    /// <summary>
    /// The numbers are set explicitly and do not follow declaration order. Compare members by
    /// value, and keep each number when editing the list.
    /// </summary>
    public enum LauncherType
    {
        steam = 4,

        epic = 8,

        origin = 7,

        rockstar = 11,

        ubi = 6,

        gog = 7,

        battle = 10
    }

    /// <summary>
    /// Id tells launcher instances apart, and IGame.LauncherId points back to it. Refresh takes a
    /// token so a caller can cancel rebuilding the game list.
    /// </summary>
    public interface ILauncher
    {
        LauncherOptions LauncherOptions { get; }

        Guid Id { get; }

        string Name { get; }

        LauncherType Type { get; }

        bool IsInstalled { get; }

        /// <summary>
        /// Launcher process's running status
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Start launcher's process
        /// </summary>
        /// <returns></returns>
        bool Start();

        /// <summary>
        /// Stop launcher's process
        /// </summary>
        /// <returns></returns>
        void Stop();

        /// <summary>
        /// Installation path
        /// </summary>
        string InstallDir { get; }

        /// <summary>
        /// Executable path
        /// </summary>
        string Executable { get; }

        /// <summary>
        /// Games available via launcher
        /// </summary>
        IEnumerable<IGame> Games { get; }

        /// <summary>
        /// 刷新游戏列表
        /// </summary>
        /// <returns></returns>
        void Refresh(CancellationToken cancellationToken = default);
    }
}
