/*
 * Deserialization target that maps the reply's "list" array onto Games as JFGameInfo entries.
 */
using accelerlib.NetService.Model;
using System.Collections.Generic;

namespace accelerlib.NetService.JFRespose
{
    public class JFGameListRs
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "list")]
        public List<JFGameInfo> Games { get; set; }

    }
}
