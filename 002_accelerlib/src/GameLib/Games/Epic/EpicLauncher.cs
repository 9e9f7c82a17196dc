/*
 * Locates the launcher through its URL-scheme handler and lists games from the JSON manifests in
 * its data folder. FindInstall must run before FindGames because it sets DataPath, and Refresh
 * calls them in that order. Off Windows, DataPath stays empty and no games are listed.
 */
using accelerlib.GameLib.Core;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace accelerlib.GameLib.Games.Epic
{
    /// <summary>
    /// The Epic Games Launcher registers its executable as the handler of its URL scheme and
    /// records each installed game in a JSON manifest (*.item) under its data folder's Manifests.
    /// The game Id is the manifest's AppName.
    /// </summary>
    public class EpicLauncher : LauncherBase
    {
        /// <summary>
        /// Data folder set by FindInstall; when it is empty, no manifests are looked for.
        /// </summary>
        private string DataPath = "";

        public EpicLauncher(LauncherOptions options) : base(options)
        {
        }

        public override string Name => "Epic Games";

        public override LauncherType Type => LauncherType.epic;

        protected override void FindInstall()
        {
            InstallDir = "";
            Executable = "";
            DataPath = "";
            if (!OperatingSystem.IsWindows())
                return;
            // The command is like "C:\...\EpicGamesLauncher.exe" %1
            var command = Registry.ClassesRoot.OpenSubKey(@"com.epicgames.launcher\shell\open\command")?.GetValue("") as string;
            if (!string.IsNullOrEmpty(command))
            {
                // A quoted command split on quotes puts the path at index 1, e.g. "C:\L\E.exe" %1
                // gives C:\L\E.exe; an unquoted command gives its first space-separated token.
                var exe = command.TrimStart().StartsWith('"') ? command.TrimStart().Split('"')[1] : command.Split(' ')[0];
                Executable = exe;
                InstallDir = Path.GetDirectoryName(exe) ?? "";
            }
            // Falls back to the ProgramData location when the registry value is missing.
            DataPath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Epic Games\EpicGamesLauncher")?.GetValue("AppDataPath") as string
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Epic\EpicGamesLauncher\Data");
        }

        protected override IEnumerable<IGame> FindGames()
        {
            var manifests = Path.Combine(DataPath, "Manifests");
            if (DataPath.Length == 0 || !Directory.Exists(manifests))
                yield break;
            foreach (var file in Directory.EnumerateFiles(manifests, "*.item"))
            {
                // A manifest that is not valid JSON throws here; Refresh catches the exception and
                // keeps only the games yielded before it.
                var item = JObject.Parse(File.ReadAllText(file));
                var appName = item.Value<string>("AppName");
                var installDir = item.Value<string>("InstallLocation");
                // Half-finished installs (bIsIncompleteInstall true) are left out, along with
                // manifests that lack a name or folder.
                if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(installDir) || item.Value<bool?>("bIsIncompleteInstall") == true)
                    continue;
                // LaunchExecutable is relative to the install folder; when it is absent,
                // Executable stays null and Game takes the largest .exe instead.
                var exe = item.Value<string>("LaunchExecutable");
                yield return new Game
                {
                    Id = appName,
                    LauncherId = Id,
                    Name = item.Value<string>("DisplayName") ?? appName,
                    InstallDir = installDir,
                    Executable = string.IsNullOrEmpty(exe) ? null : Path.Combine(installDir, exe),
                    LaunchString = $"com.epicgames.launcher://apps/{appName}?action=launch&silent=true",
                    InstallDate = File.GetCreationTime(file)
                };
            }
        }
    }
}
