/*
 * Wraps the notice array under the list key as OPNoticeInfo entries.
 */
using accelerlib.NetService.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace accelerlib.NetService.OPRespose
{
    public class OPNoticeRes
    {
        [JsonProperty("list")]
        public List<OPNoticeInfo> OPNoticeInfos { get; set; }
    }
}
