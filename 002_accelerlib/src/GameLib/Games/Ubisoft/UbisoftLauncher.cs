/*
 * Finds the client from its launcher registry key and lists each game from a subkey of that key's
 * Installs, where the subkey name is the game id. Display names come from the matching uninstall
 * entry, falling back to the install folder's name, and the install date is that folder's creation
 * time. FindGames reads the registry on its own, without depending on FindInstall.
 */
using accelerlib.GameLib.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace accelerlib.GameLib.Games.Ubisoft
{
    /// <summary>
    /// Ubisoft Connect records its install folder under HKLM\SOFTWARE\WOW6432Node\Ubisoft\Launcher
    /// and each installed game under its Installs\&lt;game id&gt; key (InstallDir); the display name
    /// is in the game's "Uplay Install &lt;id&gt;" uninstall entry. The game Id is that id.
    /// </summary>
    public class UbisoftLauncher : LauncherBase
    {
        /// <summary>
        /// Shared by FindInstall and FindGames, so both read the same key.
        /// </summary>
        private const string LauncherKey = @"SOFTWARE\WOW6432Node\Ubisoft\Launcher";

        public UbisoftLauncher(LauncherOptions options) : base(options)
        {
        }

        public override string Name => "Ubisoft Connect";

        public override LauncherType Type => LauncherType.ubi;

        protected override void FindInstall()
        {
            InstallDir = "";
            Executable = "";
            if (!OperatingSystem.IsWindows())
                return;
            var dir = Registry.LocalMachine.OpenSubKey(LauncherKey)?.GetValue("InstallDir") as string;
            if (string.IsNullOrEmpty(dir))
                return;
            InstallDir = Path.GetFullPath(dir);
            // Newer installs ship UbisoftConnect.exe, older ones upc.exe.
            Executable = Path.Combine(InstallDir, "UbisoftConnect.exe");
            if (!File.Exists(Executable))
                Executable = Path.Combine(InstallDir, "upc.exe");
        }

        protected override IEnumerable<IGame> FindGames()
        {
            if (!OperatingSystem.IsWindows())
                yield break;
            // Disposed when enumeration ends; a missing Installs key means no games.
            using var installs = Registry.LocalMachine.OpenSubKey(LauncherKey + @"\Installs");
            if (installs == null)
                yield break;
            foreach (var gameId in installs.GetSubKeyNames())
            {
                var dir = installs.OpenSubKey(gameId)?.GetValue("InstallDir") as string;
                if (string.IsNullOrEmpty(dir))
                    continue;
                dir = Path.GetFullPath(dir);
                // Looked up under a key path without WOW6432Node, unlike LauncherKey.
                var name = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Uplay Install " + gameId)?.GetValue("DisplayName") as string;
                yield return new Game
                {
                    Id = gameId,
                    LauncherId = Id,
                    Name = string.IsNullOrEmpty(name) ? Path.GetFileName(dir.TrimEnd('\\', '/')) : name,
                    InstallDir = dir,
                    LaunchString = $"uplay://launch/{gameId}/0",
                    InstallDate = Directory.Exists(dir) ? Directory.GetCreationTime(dir) : DateTime.MinValue
                };
            }
        }
    }
}
