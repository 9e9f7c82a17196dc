/*
 * Finds the launcher from its uninstall registry entry and lists its games by deserializing the
 * agent's protobuf product database. FindGames is an iterator, so the database is read only when
 * Refresh enumerates it, and any read or parse failure surfaces there. FindGames does not use
 * InstallDir, so games can be listed even when the launcher executable is not found.
 */
using accelerlib.GameLib.Core;
using accelerlib.GameLib.Games.BattleNet.Model;
using Microsoft.Win32;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;

namespace accelerlib.GameLib.Games.BattleNet
{
    /// <summary>
    /// Battle.net records its install in its uninstall entry and the installed products in the
    /// agent's protobuf database %ProgramData%\Battle.net\Agent\product.db. The game Id is the
    /// product code; the agent and the app themselves are left out.
    /// </summary>
    public class BattleNetLauncher : LauncherBase
    {
        public BattleNetLauncher(LauncherOptions options) : base(options)
        {
        }

        public override string Name => "Battle.net";

        public override LauncherType Type => LauncherType.battle;

        protected override void FindInstall()
        {
            // Cleared first, so a repeated Refresh on a machine where the entry has gone leaves
            // IsInstalled false.
            InstallDir = "";
            Executable = "";
            if (!OperatingSystem.IsWindows())
                return;
            var dir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Battle.net")?.GetValue("InstallLocation") as string;
            if (string.IsNullOrEmpty(dir))
                return;
            InstallDir = Path.GetFullPath(dir);
            Executable = Path.Combine(InstallDir, "Battle.net.exe");
            // The fallback name is not checked here; IsInstalled tests whether the file exists.
            if (!File.Exists(Executable))
                Executable = Path.Combine(InstallDir, "Battle.net Launcher.exe");
        }

        protected override IEnumerable<IGame> FindGames()
        {
            var db = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Battle.net", "Agent", "product.db");
            if (!File.Exists(db))
                yield break;
            Database database;
            // FileShare.ReadWrite lets the file be opened while another process holds it open for
            // writing.
            using (var stream = new FileStream(db, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                database = Serializer.Deserialize<Database>(stream);
            }
            foreach (var product in database.ProductInstalls)
            {
                var installDir = product.Settings?.installPath;
                if (string.IsNullOrEmpty(installDir) || product.productCode is "" or "agent" or "bna")
                    continue;
                installDir = Path.GetFullPath(installDir);
                // No Executable is set, so Game falls back to the largest .exe under InstallDir.
                yield return new Game
                {
                    Id = product.productCode,
                    LauncherId = Id,
                    Name = Path.GetFileName(installDir.TrimEnd('\\', '/')),
                    InstallDir = installDir,
                    LaunchString = $"battlenet://{product.productCode}",
                    InstallDate = Directory.Exists(installDir) ? Directory.GetCreationTime(installDir) : DateTime.MinValue
                };
            }
        }
    }
}
