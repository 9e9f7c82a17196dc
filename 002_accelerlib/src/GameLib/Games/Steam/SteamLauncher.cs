/*
 * Finds the client through the registry and walks every library folder for appmanifest files,
 * parsing each as KeyValues text into one game. FindGames needs InstallDir from FindInstall, since
 * the library list starts from it and libraryfolders.vdf lives beneath it. Manifests without an
 * appid are skipped; a missing name or installdir gives an empty value rather than a failure.
 */
using accelerlib.GameLib.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValveKeyValue;

namespace accelerlib.GameLib.Games.Steam
{
    /// <summary>
    /// Steam records its install in the registry, its library folders in
    /// steamapps\libraryfolders.vdf and each installed game in a library's
    /// steamapps\appmanifest_&lt;appid&gt;.acf. The game Id is the appid.
    /// </summary>
    public class SteamLauncher : LauncherBase
    {
        public SteamLauncher(LauncherOptions options) : base(options)
        {
        }

        public override string Name => "Steam";

        public override LauncherType Type => LauncherType.steam;

        protected override void FindInstall()
        {
            InstallDir = "";
            Executable = "";
            if (!OperatingSystem.IsWindows())
                return;
            // The per-user value is tried first and the machine-wide value is the fallback; either
            // one is then turned into a full path.
            var path = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam")?.GetValue("SteamPath") as string;
            if (string.IsNullOrEmpty(path))
                path = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Valve\Steam")?.GetValue("InstallPath") as string;
            if (string.IsNullOrEmpty(path))
                return;
            InstallDir = Path.GetFullPath(path);
            // steam.exe is not checked here; IsInstalled does that.
            Executable = Path.Combine(InstallDir, "steam.exe");
        }

        protected override IEnumerable<IGame> FindGames()
        {
            if (!Directory.Exists(InstallDir))
                yield break;
            foreach (var library in GetLibraries())
            {
                var steamapps = Path.Combine(library, "steamapps");
                if (!Directory.Exists(steamapps))
                    continue;
                foreach (var manifest in Directory.EnumerateFiles(steamapps, "appmanifest_*.acf"))
                {
                    var state = Read(manifest);
                    var appid = (string)state?["appid"];
                    if (string.IsNullOrEmpty(appid))
                        continue;
                    // LastUpdated is in Unix seconds; a missing or unparsable value leaves 0,
                    // which maps to DateTime.MinValue below.
                    long.TryParse((string)state["LastUpdated"], out var updated);
                    yield return new Game
                    {
                        Id = appid,
                        LauncherId = Id,
                        Name = (string)state["name"] ?? "",
                        InstallDir = Path.Combine(steamapps, "common", (string)state["installdir"] ?? ""),
                        LaunchString = $"steam://rungameid/{appid}",
                        InstallDate = updated > 0 ? DateTimeOffset.FromUnixTimeSeconds(updated).LocalDateTime : DateTime.MinValue
                    };
                }
            }
        }

        /// <summary>
        /// The Steam folder itself plus the folders libraryfolders.vdf lists: entries with a
        /// "path" key, or (older files) numbered entries whose value is the path.
        /// </summary>
        private IEnumerable<string> GetLibraries()
        {
            // The client folder always counts as a library, even when the vdf file is missing.
            var libraries = new List<string> { InstallDir };
            var folders = Read(Path.Combine(InstallDir, "steamapps", "libraryfolders.vdf"));
            if (folders != null)
            {
                foreach (var folder in folders.Children)
                {
                    // Newer entries are blocks with a path key; older ones are numbered scalars
                    // such as "1" "D:\Games". Any other scalar gets null and is skipped.
                    string path = folder.Value.ValueType == KVValueType.Collection ? (string)folder["path"]
                        : int.TryParse(folder.Name, out _) ? (string)folder.Value : null;
                    if (!string.IsNullOrEmpty(path))
                        libraries.Add(Path.GetFullPath(path));
                }
            }
            // Case-insensitive, so a folder listed both as InstallDir and in the vdf is scanned
            // once.
            return libraries.Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private static KVObject Read(string file)
        {
            if (!File.Exists(file))
                return null;
            using var stream = File.OpenRead(file);
            // HasEscapeSequences makes doubled backslashes in stored paths read as single ones.
            return KVSerializer.Create(KVSerializationFormat.KeyValues1Text).Deserialize(stream, new KVSerializerOptions { HasEscapeSequences = true });
        }
    }
}
