/*
 * Node lookup reply. The proxys list holds the game's proxy nodes, and three single GameNodeInfo
 * entries carry the download, login and cf-download proxies; each stays null when its key is
 * missing.
 */
using accelerlib.NetService.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace accelerlib.NetService.OPRespose
{
    public class OPGetNodesRes
    {
        [JsonProperty("proxys")]
        public List<GameNodeInfo> Nodes { get; set; }
        [JsonProperty("downloadProxy")]
        public GameNodeInfo DownloadNode { get; set; }
        [JsonProperty("loginProxy")]
        public GameNodeInfo LoginProxy { get; set; }
        [JsonProperty("cfDownloadProxy")]
        public GameNodeInfo CfDownloadProxy { get; set; }
    }
}
