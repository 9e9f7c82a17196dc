using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace accelerlib.GameLib.Core
{
    /// <summary>
    /// What every launcher shares: the process handling of its executable and a game list that
    /// Refresh rebuilds from what the launcher itself records on this machine.
    /// </summary>
    public abstract class LauncherBase : ILauncher
    {
        protected LauncherBase(LauncherOptions options)
        {
            LauncherOptions = options ?? new LauncherOptions();
        }

        public LauncherOptions LauncherOptions { get; }

        public Guid Id { get; } = Guid.NewGuid();

        public abstract string Name { get; }

        public abstract LauncherType Type { get; }

        public bool IsInstalled => !string.IsNullOrEmpty(Executable) && File.Exists(Executable);

        public bool IsRunning => IsInstalled && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Executable)).Length > 0;

        public string InstallDir { get; protected set; } = "";

        public string Executable { get; protected set; } = "";

        public IEnumerable<IGame> Games { get; private set; } = new List<IGame>();

        public bool Start()
        {
            if (!IsInstalled)
                return false;
            try
            {
                Process.Start(new ProcessStartInfo(Executable) { UseShellExecute = true, WorkingDirectory = InstallDir });
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"start launcher {Name} failed");
                return false;
            }
        }

        public void Stop()
        {
            if (!IsInstalled)
                return;
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Executable)))
            {
                try
                {
                    process.Kill(true);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, $"stop launcher {Name} failed");
                }
            }
        }

        /// <summary>
        /// A launcher whose records cannot be read ends up with no games; the others still scan.
        /// </summary>
        public void Refresh(CancellationToken cancellationToken = default)
        {
            var games = new List<IGame>();
            try
            {
                FindInstall();
                foreach (var game in FindGames())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    games.Add(game);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"scan launcher {Name} failed");
            }
            Games = games;
        }

        /// <summary>
        /// Sets InstallDir and Executable from where the launcher records its install.
        /// </summary>
        protected abstract void FindInstall();

        /// <summary>
        /// The installed games as the launcher records them.
        /// </summary>
        protected abstract IEnumerable<IGame> FindGames();
    }
}
