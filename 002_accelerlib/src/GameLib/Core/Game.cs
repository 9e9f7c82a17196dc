using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace accelerlib.GameLib.Core
{
    /// <summary>
    /// An installed game as a launcher records it. The executables are looked up in InstallDir
    /// when read; where the launcher does not name the main one, the largest is taken.
    /// </summary>
    public class Game : IGame
    {
        public string Id { get; init; }

        public Guid LauncherId { get; init; }

        public string Name { get; init; }

        public string InstallDir { get; init; }

        private string _Executable;
        public string Executable
        {
            get => _Executable ?? Executables.OrderByDescending(x => new FileInfo(x).Length).FirstOrDefault() ?? "";
            init => _Executable = value;
        }

        public Icon ExecutableIcon => File.Exists(Executable) ? Icon.ExtractAssociatedIcon(Executable) : null;

        public IEnumerable<string> Executables => Directory.Exists(InstallDir)
            ? Directory.EnumerateFiles(InstallDir, "*.exe", SearchOption.AllDirectories)
            : Enumerable.Empty<string>();

        private string _WorkingDir;
        public string WorkingDir
        {
            get => _WorkingDir ?? (Executable.Length > 0 ? Path.GetDirectoryName(Executable) : InstallDir);
            init => _WorkingDir = value;
        }

        public string LaunchString { get; init; }

        public DateTime InstallDate { get; init; } = DateTime.MinValue;

        public bool IsRunning => Executable.Length > 0 && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Executable)).Length > 0;
    }
}
