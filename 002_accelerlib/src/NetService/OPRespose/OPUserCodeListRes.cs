/*
 * Cdkey page reply with two text fields and lists of used and unused cdkeys. The lists are public
 * fields that start empty, so they stay non-null when the JSON omits them.
 */
using System.Collections.Generic;
using accelerlib.NetService.Model;
using Newtonsoft.Json;

namespace accelerlib.NetService.OPRespose
{
    public class OPUserCodeListRes 
    {
        [JsonProperty("copyWriting")]
        public string CopyWriting { get; set; }
        [JsonProperty("ruleDesc")]
        public string RuleDesc { get; set; }
        [JsonProperty("hasUsedList")]
        public List<CdkeyInfo> HasUsedList = new List<CdkeyInfo>();
        [JsonProperty("unUsedList")]
        public List<CdkeyInfo> UnUsedList = new List<CdkeyInfo>();
    }
}
