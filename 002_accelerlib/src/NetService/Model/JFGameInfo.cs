/*
 * Extends the shared id and name with the full per-game record the server sends: display text and
 * images, area and platform data, routing and DNS settings, notice lists, host entries and many
 * int switches. Two values, the areas and the user-defined setting, are kept as raw objects and
 * parsed only on demand. GetAreasInfo turns the areas into OPGameAreaInfo entries, and
 * GetDefSetting turns the user-defined value into an OPAccDefSetting. Both methods parse the
 * value's ToString text with SerializationHelper.ScriptDeserialize.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public class JFGameInfo : GameInfoBase
    {
        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }
        /// <summary>
        /// Typed as object so the area JSON is stored as it was received; GetAreasInfo parses it
        /// later.
        /// </summary>
        [JsonProperty("area")]
        public object Areas { get; set; }
        [JsonProperty("downArea")]
        public string DownArea { get; set; }
        [JsonProperty("loginArea")]
        public string LoginArea { get; set; }
        [JsonProperty("platformId")]
        public string Platform { get; set; }
        [JsonProperty("platform")]
        public string PlatFormName { get; set; }
        [JsonProperty("icon")]
        public string Thumbnail { get; set; }
        [JsonProperty("coverImg")]
        public string SpeedImg { get; set; }
        [JsonProperty("backgroundImage")]
        public string SpeedBackgroundImage { get; set; }
        [JsonProperty("route")]
        public string Route { get; set; }
        [JsonProperty("dns")]
        public string Dns { get; set; }
        [JsonProperty("pattern")]
        public string Pattern { get; set; }
        /// <summary>
        /// 是否显示节点信息
        /// </summary>
        [JsonProperty("showCircuit")]
        public int ShowCircuit { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        [JsonProperty("inland")]
        public int Inland { get; set; }
        /// <summary>
        /// 官网连接
        /// </summary>
        [JsonProperty("officialSite")]
        public string OfficialSite { get; set; }
        /// <summary>
        /// 加速地址
        /// </summary>
        [JsonProperty("speedUrl")]
        public string SpeedUrl { get; set; }
        [JsonProperty("holdUrl")]
        public string HoldUrl { get; set; }

        [JsonProperty("playProgress")]
        public string PlayProgress { get; set; }

        [JsonProperty("downProgress")]
        public string DownProgress { get; set; }

        /// <summary>
        /// Kept raw like Areas; GetDefSetting parses it into OPAccDefSetting each time it is
        /// called.
        /// </summary>
        [JsonProperty("userDefined")]
        public object UserDefined { get; set; }
        [JsonProperty("aclPlay")]
        public string GamePkg { get; set; }

        [JsonProperty("aclDown")]
        public string DownPkg { get; set; }

        [JsonProperty("speedLimitProgressList")]
        public string SpeedLimitProgressList { get; set; }

        [JsonProperty("speedLimitProgressRate")]
        public int SpeedLimitProgressRate { get; set; }

        [JsonProperty("icmpSwitch")]
        public int IcmpSwitch { get; set; }

        [JsonProperty("icmpDelayTime")]
        public int IcmpDelayTime { get; set; }

        [JsonProperty("playToDown")]
        public int PlayToDown { get; set; }

        [JsonProperty("playToPage")]
        public int PlayToPage { get; set; }

        [JsonProperty("closePageSpeed")]
        public int ClosePageSpeed { get; set; }

        /// <summary>
        /// Each notice list stays null when its key is missing from the JSON, because none of them
        /// has an initializer.
        /// </summary>
        [JsonProperty("noticeTop")]
        public List<GameInfoNotice> NoticeTop { get; set; }

        [JsonProperty("noticeMiddle")]
        public List<GameInfoNotice> NoticeMiddle { get; set; }

        [JsonProperty("noticeBottom")]
        public List<GameInfoNotice> NoticeBottom { get; set; }

        [JsonProperty("hosts")]
        public List<OPGameHostInfo> Hosts { get; set; }

        [JsonProperty("shortcut")]
        public string Shortcut { get; set; }

        [JsonProperty("platformList")]
        public List<OPGamePlatformInfo> PlatformList { get; set; }
        /// <summary>
        /// Starts at 1, so a record whose JSON omits showNode keeps the value 1 rather than 0.
        /// </summary>
        [JsonProperty("showNode")]
        public int ShowNode { get; set; } = 1;

        [JsonProperty("closeHistoryNode")]
        public int CloseHistoryNode { get; set; }
        /// <summary>
        /// Returns the parsed setting, or null in three cases: the value is null, its text is
        /// blank, or parsing fails. Parse errors are swallowed here, so callers must check for null
        /// rather than catch an exception.
        /// </summary>
        public OPAccDefSetting GetDefSetting()
        {
            if (UserDefined != null && !string.IsNullOrWhiteSpace(UserDefined.ToString()))
            {
                try
                {
                    var info = SerializationHelper.ScriptDeserialize<OPAccDefSetting>(UserDefined.ToString());
                    Serilog.Log.Logger.Debug("found game def setting");
                    return info;
                }
                catch (Exception)
                {
                }
            }

            return null;

        }

        public List<OPGameAreaInfo> GetAreasInfo()
        {
            // A null Areas gives an empty list rather than null.
            if(Areas == null)
            {
                return new List<OPGameAreaInfo>();
            }
            // Unlike GetDefSetting, this call is not wrapped in a try block, so malformed area
            // text throws to the caller.
            return SerializationHelper.ScriptDeserialize<List<OPGameAreaInfo>>(Areas.ToString());
        }

        /// <summary>
        /// Optional DNS proxy settings; this stays null when the JSON has no dnsConfig key.
        /// </summary>
        [JsonProperty("dnsConfig")]
        public OPDnsProxyConfig DnsConfig { get; set; }
    }
}
