/*
 * Builds an acceleration event record from game and node info plus the outcome of one acceleration
 * attempt. The constructor copies these into flat string and number fields and fills the inherited
 * bIGame and bINode references with the parsed game ID and the node ID. BIGameAccImportInfo adds
 * an action type string to BIExposeInfo.
 */
#region

using System.Net.NetworkInformation;
using System.Net.Sockets;
using accelerlib.NetService.Model;
using accelerlib.OpLog.Model;
using Newtonsoft.Json;

#endregion

namespace accelerlib.OpLog.Model;

public class BIGameAccImportInfo : BIExposeInfo
{
    public string action_type { get; set; }
}

public class BIGameAcc : BIObBase
{
    public string id { get; set; }
    public string name { get; set; }
    public string ip { get; set; }
    public string status { get; set; }
    public string area { get; set; }
    public string is_succeed { get; set; }
    public string failure_reason { get; set; }
    public int handle_duration { get; set; }
    public long speed_duration { get; set; }
    public int currentProtocol { get; set; }
    public string real_area { get; set; }

    public BIGameAcc(GameInfoBase game_info, GameNodeInfo node_info, string _status, string _area,
        bool _is_succeed, string _failure_reason, int _handle_duration, long _speed_duration,
        int _currentProtocol = 0
    )
    {
        // A missing or non-numeric game ID leaves _id at 0, so bIGame.ID becomes "0" while id
        // keeps the raw string; for example, "abc" gives "0".
        int.TryParse(game_info?.ID, out var _id);
        id = game_info?.ID;
        name = game_info?.Name;
        // A null node yields just ":".
        ip = $"{node_info?.IP}:{node_info?.Port}";
        status = _status;
        area = _area;
        real_area = node_info?.RegionReal;
        is_succeed = _is_succeed ? "成功" : "失败";
        failure_reason = _failure_reason;
        handle_duration = _handle_duration;
        speed_duration = _speed_duration;
        bIGame = new BIGame { ID = _id.ToString() };
        bINode = new BINode { ID = node_info == null ? "" : node_info.ID.ToString() };
        currentProtocol = _currentProtocol;
    }
}
