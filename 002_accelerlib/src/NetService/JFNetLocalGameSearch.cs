/*
 * Looks up games that match what was found locally. The shortcut names are joined by commas, and
 * the platform entries are serialized to one compact JSON string. Both go out as string fields.
 * When the reply has code 1 and carries data, it is parsed into a JFGameListRs, and parse errors
 * are logged.
 */
using accelerlib.NetService.JFRespose;
using accelerlib.OPRespose.Model;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace accelerlib.NetService
{
    public class JFNetLocalGameSearch : OPNetBase
    {
        public List<object> PlatformsParameters { get; private set; }
        public List<string> LocalGameShortcutParameters { get; private set; }

        public JFGameListRs GamesRs { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    GamesRs = SerializationHelper.ScriptDeserialize<JFGameListRs>(res.Data.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            return new
            {
                Shortcuts = string.Join(",", LocalGameShortcutParameters),
                Platforms = SerializationHelper.GetSerialization(PlatformsParameters, Formatting.None, null)
            };
        }


        public JFNetLocalGameSearch(List<object> local_games, List<string> local_game_shortcuts) : base()
        {
            // Both lists are stored by reference, so the body reflects their contents when it is
            // built.
            PlatformsParameters = local_games;
            LocalGameShortcutParameters = local_game_shortcuts;
            Method = Method.Post;
            Path = "/jifengpc/game/list/local";
        }
    }
}
