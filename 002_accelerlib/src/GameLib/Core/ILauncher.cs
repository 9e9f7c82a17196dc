using System;
using System.Collections.Generic;
using System.Threading;

namespace accelerlib.GameLib.Core
{
    /// <summary>
    /// The numbers are the platform codes the back end uses (the local game search sends them and
    /// game platform lists carry them). They do not follow declaration order.
    /// </summary>
    public enum LauncherType
    {
        steam = 4,

        epic = 7,

        origin = 6,

        rockstar = 11,

        ubi = 10,

        gog = 9,

        battle = 8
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
