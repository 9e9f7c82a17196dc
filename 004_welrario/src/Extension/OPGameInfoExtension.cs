using accelerlib.GameLib;
using accelerlib.NetService.Model;
using Serilog;
using System;
using System.IO;
using System.Linq;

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
    }
}
