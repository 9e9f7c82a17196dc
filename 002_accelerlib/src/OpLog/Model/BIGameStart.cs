/*
 * Records how a game was launched. It takes the name, path flags and start path from the start
 * info, and links the parsed game ID and the node ID through the inherited references. Null game,
 * node or start info falls back to null, empty, zero or false values instead of throwing.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using accelerlib.NetService.Model;
using accelerlib.OpLog.Model;
using Newtonsoft.Json;

namespace accelerlib.OpLog.Model;

public class BIGameStart : BIObBase
{
    public string game_name { get; set; }
    public BIGameStartSatusType start_situation { get; set; }
    public BIGameStartType start_type { get; set; }
    public bool is_local_path { get; set; }
    public bool is_default_path { get; set; }
    public string start_path { get; set; }
    public bool is_local_install { get; set; }
    public GameNodeInfo current_node { get; set; }

    public BIGameStart(GameInfoBase gameInfo, GameNodeInfo nodeInfo, GameStartInfo gameStartInfo, 
        BIGameStartSatusType start_situation, bool is_local_install)
    {
        // A missing or non-numeric ID parses to 0, so bIGame.ID becomes "0".
        int.TryParse(gameInfo?.ID, out var _id);
        current_node = nodeInfo;
        bIGame = new BIGame { ID = _id.ToString() };
        bINode = new BINode { ID = nodeInfo == null ? "" : nodeInfo.ID.ToString() };
        // A null game leaves the name null.
        game_name = gameInfo?.Name;
        this.start_situation = start_situation;
        // Null start info or a false IsInternalGameStart both count as 私人启动.
        start_type = gameStartInfo?.IsInternalGameStart == true ? BIGameStartType.官方启动 : BIGameStartType.私人启动;
        is_local_path = gameStartInfo?.IsLocalPath ?? false;
        is_default_path = gameStartInfo?.IsDefaultPath ?? false;
        start_path = gameStartInfo?.StartPath;
        // True if the caller passes true or the start path is local.
        this.is_local_install = is_local_install || (gameStartInfo?.IsLocalPath ?? false);
    }
}
