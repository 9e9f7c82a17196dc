using accelerlib.GameLib;
using accelerlib.NetService.Model;
using accservice.Model.Enum;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using welrario.Model;

namespace welrario.Extension
{
    public static class OPGameInfoExtension
    {
        /// <summary>
        /// Where the game looks installed, found the way LocalGameViewModel.LocalGameExists finds
        /// it: a desktop shortcut with the game's shortcut name, else the launcher game whose Id is
        /// Platform or matches a PlatformList entry of that launcher's type (its executable, else
        /// its folder). Empty when none is found.
        /// </summary>
        public static string GetGamePath(this OPGameInfo gameInfo)
        {
            try
            {
                if (!string.IsNullOrEmpty(gameInfo.Shortcut))
                {
                    foreach (var desktop in new[] { Environment.SpecialFolder.Desktop, Environment.SpecialFolder.CommonDesktopDirectory })
                    {
                        var link = Path.Combine(Environment.GetFolderPath(desktop), gameInfo.Shortcut);
                        if (File.Exists(link))
                            return link;
                    }
                }

                var game = new LauncherManager(new() { QueryOnlineData = true }).GetLaunchers()
                    .SelectMany(launcher => launcher.Games.Where(game => game.Id == gameInfo.Platform.ToString()
                        || (gameInfo.PlatformList?.Any(gp => gp.ID == ((int)launcher.Type).ToString() && gp.PlatformId == game.Id) ?? false)))
                    .FirstOrDefault();
                if (game != null)
                    return game.Executable.Length > 0 ? game.Executable : game.InstallDir;
            }
            catch (Exception ex)
            {
                Log.Warning(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// The acceleration modes of the game, read from Pattern as a comma-separated list of
        /// AccModeType numbers in order of recommendation (e.g. "1,3"): PriorityLevel is the
        /// position; numbers that name no mode, and Tap (no backend in this client), are skipped. A game with no usable Pattern gets WFP
        /// alone, so the node window always has a mode to query nodes with.
        /// </summary>
        public static List<AccModeEntity> GetAccModes(this OPGameInfo gameInfo)
        {
            var modes = new List<AccModeEntity>();
            foreach (var item in (gameInfo.Pattern ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (int.TryParse(item, out var type) && Enum.IsDefined(typeof(AccModeType), type) && type != (int)AccModeType.Tap && !modes.Any(x => (int)x.Type == type))
                {
                    modes.Add(new AccModeEntity() { Type = (AccModeType)type, PriorityLevel = modes.Count });
                }
            }
            if (!modes.Any())
            {
                modes.Add(new AccModeEntity() { Type = AccModeType.WFP, PriorityLevel = 0 });
            }
            return modes;
        }
    }
}
