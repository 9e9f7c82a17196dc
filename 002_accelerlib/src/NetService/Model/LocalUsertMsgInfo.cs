/*
 * Groups a list of UserMessageInfo entries under one rid, read from the rid and msg_list JSON
 * keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class LocalUsertMsgInfo
    {
        [JsonProperty("rid")]
        public string RID { get; set; }

        [JsonProperty("msg_list")]
        public List<UserMessageInfo> Msgs { get; set; }
    }
}
