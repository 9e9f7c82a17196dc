using System;
using System.Collections.Generic;
using System.Drawing;

namespace accelerlib.GameLib.Core
{
    /// <summary>
    /// An installed game as exposed by a launcher. LauncherId refers to the Id of the ILauncher
    /// that lists this game in Games. All members are read-only, so callers cannot change them
    /// through this interface. IsRunning reflects the process state at the moment it is read.
    /// </summary>
    public interface IGame
    {
        /// <summary>
        /// ID of the game
        /// </summary>
        string Id { get; }

        /// <summary>
        /// ID of the launcher owning this game
        /// </summary>
        Guid LauncherId { get; }

        /// <summary>
        /// Game name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Install directory of the game
        /// </summary>
        string InstallDir { get; }

        /// <summary>
        /// Main game executable
        /// </summary>
        string Executable { get; }

        /// <summary>
        /// Main game executable icon
        /// </summary>
        Icon ExecutableIcon { get; }

        /// <summary>
        /// Other executables within the installation directory
        /// </summary>
        IEnumerable<string> Executables { get; }

        /// <summary>
        /// Game's working directory
        /// </summary>
        string WorkingDir { get; }

        /// <summary>
        /// Launch string to open game, start a program, etc.
        /// </summary>
        string LaunchString { get; }

        /// <summary>
        /// Date and Time when game was installed
        /// </summary>
        /// <remarks>
        /// Can return DateTime.MinValue if no installed date is available
        /// </remarks>
        DateTime InstallDate { get; }

        /// <summary>
        /// Game process's running status
        /// </summary>
        bool IsRunning { get; }
    }
}
