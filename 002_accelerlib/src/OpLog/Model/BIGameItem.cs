/*
 * Maps a JSON "node" array whose items each carry only a string "id" onto BINode objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace accelerlib.OpLog.Model
{
    public class BINodeEntity
    {
        [JsonProperty("node")]
        public List<BINode> BINodes { get; set; }
    }

    public class BINode
    {
        [JsonProperty("id")]
        public string ID { get; set; }
    }
}
