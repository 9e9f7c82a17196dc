/*
 * Reports a game acceleration error as a game_acc_err event, sending the game id and name, a log
 * path and an error type as given, plus a local timestamp.
 */
using accelerlib.OpLog.Model;
using Newtonsoft.Json;

namespace accelerlib.OpLog;

public class GameAccErrEvent :VoEvent
{
    public GameAccErrEvent(string current_game_id, string current_game_name, string logpath, string err_type):base()
    {
        opevent = "game_acc_err";
        vo_params = SerializationHelper.GetSerialization(new
        {
            current_game_id,
            current_game_name,
            logpath,
            err_type
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}
