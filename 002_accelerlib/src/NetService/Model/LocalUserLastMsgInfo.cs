/*
 * Pairs a user rid with the id of the last message, both kept as strings.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class LocalUserLastMsgInfo 
    {
        [JsonProperty("rid")]
        public string RID { get; set; }
        [JsonProperty("last_msg_id")]
        public string LastMsgID { get; set; }
    }
}
