/*
 * Finds the client from its registry path and lists games by reading each .mfst manifest under the
 * ProgramData LocalContent folder as a URL query string. Game names come from the folder that
 * holds the manifest, and the install date from the manifest's creation time.
 */
using accelerlib.GameLib.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace accelerlib.GameLib.Games.Origin
{
    /// <summary>
    /// Origin records its executable in the registry (ClientPath) and each installed game in a
    /// manifest (*.mfst) under %ProgramData%\Origin\LocalContent\&lt;game&gt;\, a URL query string
    /// holding the content id and the install path (dipinstallpath). The game Id is the first
    /// content id.
    /// </summary>
    public class OriginLauncher : LauncherBase
    {
        public OriginLauncher(LauncherOptions options) : base(options)
        {
        }

        public override string Name => "Origin";

        public override LauncherType Type => LauncherType.origin;

        protected override void FindInstall()
        {
            InstallDir = "";
            Executable = "";
            if (!OperatingSystem.IsWindows())
                return;
            var exe = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Origin")?.GetValue("ClientPath") as string;
            if (string.IsNullOrEmpty(exe))
                return;
            Executable = exe;
            InstallDir = Path.GetDirectoryName(exe) ?? "";
        }

        protected override IEnumerable<IGame> FindGames()
        {
            var content = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Origin", "LocalContent");
            if (!Directory.Exists(content))
                yield break;
            foreach (var file in Directory.EnumerateFiles(content, "*.mfst", SearchOption.AllDirectories))
            {
                // The leading '?' is removed so the first key parses as id rather than ?id;
                // ParseQueryString also URL-decodes values such as an encoded dipinstallpath.
                var query = HttpUtility.ParseQueryString(File.ReadAllText(file).Trim().TrimStart('?'));
                // Takes the first non-empty id of the comma list: id=,A,B gives A.
                var id = query["id"]?.Split(',').FirstOrDefault(x => x.Length > 0);
                var installDir = query["dipinstallpath"];
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(installDir))
                    continue;
                // No Executable is given, so Game takes the largest .exe under InstallDir.
                yield return new Game
                {
                    Id = id,
                    LauncherId = Id,
                    Name = Path.GetFileName(Path.GetDirectoryName(file)),
                    InstallDir = installDir,
                    LaunchString = $"origin://launchgame/{id}",
                    InstallDate = File.GetCreationTime(file)
                };
            }
        }
    }
}
