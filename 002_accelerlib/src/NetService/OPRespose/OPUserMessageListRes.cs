/*
 * Message list reply whose items key fills userMessages; NetUserMessageList stores it as Megs.
 */
using accelerlib.NetService.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace accelerlib.NetService.OPRespose
{
    public class OPUserMessageListRes
    {
        [JsonProperty("items")]
        public List<UserMessageInfo> userMessages { get; set; }
    }
}
