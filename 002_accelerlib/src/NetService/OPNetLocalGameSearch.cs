/*
 * Matches locally found games against the server in two forms. Both classes take a list of
 * platform entries and a list of shortcut strings. GetPostBody joins the shortcuts with commas and
 * serializes the platform list to JSON, so both are sent as strings. NetLocalGameSearch posts to
 * the local list path and reads the reply as OPGameListRs. NetLocalGameSearchEx sets a JSON
 * content type and a TimeOut of 100000, and adds an empty string array to its body. It builds its
 * URL from FixedHost with its own client path and reads the reply as BIGaemListRs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Serilog;

using accelerlib.NetService.OPRespose;
using System.Runtime.InteropServices.ComTypes;

namespace accelerlib.NetService
{
    public class NetLocalGameSearch : OPNetBase
    {
        public List<object> PlatformsParameters { get; private set; }
        public List<string> LocalGameShortcutParameters { get; private set; }
        public OPGameListRs? GamesRs { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    GamesRs = SerializationHelper.ScriptDeserialize<OPGameListRs>(res.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        public override object GetPostBody()
        {
            // e.g. shortcuts ["a","b"] become "a,b", and an empty list gives an empty string.
            var localGames = String.Join(",", LocalGameShortcutParameters);
            var platformGames = SerializationHelper.GetSerialization(PlatformsParameters);
            return new OPLocalGameBody(localGames, platformGames);
        }
        public NetLocalGameSearch(List<object> local_games, List<string> local_game_shortcuts) : base()
        {
            PlatformsParameters = local_games;
            LocalGameShortcutParameters = local_game_shortcuts;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/game/list/local";
        }
    }
    public class NetLocalGameSearchEx : OPNetBase
    {
        public List<object> PlatformsParameters { get; private set; }
        public List<string> LocalGameShortcutParameters { get; private set; }
        public BIGaemListRs GamesRs { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    GamesRs = SerializationHelper.ScriptDeserialize<BIGaemListRs>(res.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        public override object GetPostBody()
        {
            var localGames = String.Join(",", LocalGameShortcutParameters);
            var platformGames = SerializationHelper.GetSerialization(PlatformsParameters);
            // The first argument is always an empty array here.
            return new OPLocalGameBodyEx(new string[0], localGames, platformGames);
        }

        public override string GetFullPath(string host = "")
        {
            // The Path set in the constructor is not part of this URL; FixedHost is always used
            // and the host argument is ignored.
            return FixedHost.TrimEnd('/') + "/pcapi/client_pc/game/list/local";
        }
        public NetLocalGameSearchEx(List<object> local_games, List<string> local_game_shortcuts) : base()
        {
            ContentType = "application/json";
            PlatformsParameters = local_games;
            LocalGameShortcutParameters = local_game_shortcuts;
            Method = RestSharp.Method.Post;      
            Path = "/pcapi/game/list/local";
            TimeOut = 100000;
        }
    }
}
