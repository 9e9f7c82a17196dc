/*
 * Builds a fresh set of five launchers, each with a new Id, on every GetLaunchers call, and
 * refreshes each in turn before returning, so the call blocks for the whole scan.
 */
using accelerlib.GameLib.Core;
using accelerlib.GameLib.Games.BattleNet;
using accelerlib.GameLib.Games.Epic;
using accelerlib.GameLib.Games.Origin;
using accelerlib.GameLib.Games.Steam;
using accelerlib.GameLib.Games.Ubisoft;
using System.Collections.Generic;

namespace accelerlib.GameLib
{
    /// <summary>
    /// Gives one launcher per supported type, installed or not, each with its games read.
    /// </summary>
    public class LauncherManager
    {
        private readonly LauncherOptions options;

        public LauncherManager(LauncherOptions options = null)
        {
            // A null argument gets default options, which all launchers created here share.
            this.options = options ?? new LauncherOptions();
        }

        public IEnumerable<ILauncher> GetLaunchers()
        {
            var launchers = new List<ILauncher>
            {
                new SteamLauncher(options),
                new EpicLauncher(options),
                new OriginLauncher(options),
                new UbisoftLauncher(options),
                new BattleNetLauncher(options)
            };
            foreach (var launcher in launchers)
            {
                // Refresh catches each launcher's own scan errors, so one failing launcher does
                // not stop the rest; no cancellation token is passed.
                launcher.Refresh();
            }
            return launchers;
        }
    }
}
