/*
 * Two wrappers for the same list key: one yields OPGameInfo entries, the other yields BIGame
 * entries.
 */
using accelerlib.NetService.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace accelerlib.NetService.OPRespose
{
    public class OPGameListRs 
    {
        [JsonProperty("list")]
        public List<OPGameInfo> Games { get; set; }
    }

    public class BIGaemListRs
    {
        [JsonProperty("list")]
        public List<OpLog.Model.BIGame> Games { get; set; }
    }

}
