/*
 * Holds one cdkey with its creation time as raw text, plus an Enabled flag that starts true.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class CdkeyInfo 
    {
        [JsonProperty("cdkey")]
        public string CdKey { get; set; }

        [JsonProperty("created_at")]
        public string CreatedTime { get; set; }

        public bool Enabled { get; set; } = true;
    }
}
