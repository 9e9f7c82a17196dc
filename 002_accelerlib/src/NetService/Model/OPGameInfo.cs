/*
 * Describes one game as delivered in JSON, with each property bound to a camelCase key through
 * Json.NET attributes. Most fields are stored as received. Two are kept loosely typed and parsed
 * again on demand. Areas becomes area records through GetAreasInfo, and UserDefined becomes an
 * OPAccDefSetting through GetDefSetting. The two helpers treat bad input differently:
 * GetDefSetting swallows failures and returns null, while GetAreasInfo lets parse errors
 * propagate.
 */
using System;
using System.Collections.Generic;

namespace accelerlib.NetService.Model
{
    /// <summary>
    /// The attribute lets binary serialization copy this type. Inherited members and the referenced
    /// types must also be serializable for that to succeed.
    /// </summary>
    [Serializable]
    public class OPGameInfo : GameInfoBase
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "subtitle")]
        public string Subtitle { get; set;}

        /// <summary>
        /// Declared as object so that any JSON shape is accepted here. Json.NET stores such a value
        /// as a token, whose ToString yields text that GetAreasInfo parses again.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "area")]
        public object Areas { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "downArea")]
        public string DownArea { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "loginArea")]
        public string LoginArea { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "platform")]
        public int Platform { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "platformName")]
        public string PlatFormName { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "thumbnail")]
        public string Thumbnail { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "speedImg")]
        public string SpeedImg { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "speedBackgroundImage")]
        public string SpeedBackgroundImage { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "route")]
        public string Route { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "dns")]
        public string Dns { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "pattern")]
        public string Pattern { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "showNode")]
        public int ShowNode { get; set;}

        /// <summary>
        /// 是否显示线路
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "showCircuit")]
        public int ShowCircuit { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public int Type { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "inland")]
        public int Inland { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "officialSite")]
        public string  OfficialSite{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "speedUrl")]
        public string SpeedUrl { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "holdUrl")]
        public string HoldUrl { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "playProgress")]
        public string PlayProgress { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "downProgress")]
        public string DownProgress { get; set;}

        /// <summary>
        /// Kept raw for the same reason as Areas; GetDefSetting parses it on demand.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "userDefined")]
        public object UserDefined { get; set;}

        /// <summary>
        /// The JSON keys "aclPlay" and "aclDown" bind to GamePkg and DownPkg, so renaming either
        /// side breaks the mapping.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "aclPlay")]
        public string GamePkg { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "aclDown")]
        public string DownPkg { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "speedLimitProgressList")]
        public string SpeedLimitProgressList { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "speedLimitProgressRate")]
        public int SpeedLimitProgressRate { get; set;}

        [Newtonsoft.Json.JsonProperty(PropertyName = "icmpSwitch")]
        public int IcmpSwitch { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "icmpDelayTime")]
        public int IcmpDelayTime { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "playToDown")]
        public int PlayToDown { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "playToPage")]
        public int PlayToPage { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "closePageSpeed")]
        public int ClosePageSpeed { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "noticeTop")]
        public List<GameInfoNotice> NoticeTop { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "noticeMiddle")]
        public List<GameInfoNotice> NoticeMiddle { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "noticeBottom")]
        public List<GameInfoNotice> NoticeBottom { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "hosts")]
        public List<OPGameHostInfo>  Hosts{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "shortcut")]
        public string Shortcut { get;set; }


        /// <summary>
        /// Each entry carries its own platform id, name, icon and shortcut.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "platformList")]
        public List<OPGamePlatformInfo> PlatformList { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "closeHistoryNode")]
        public int CloseHistoryNode { get; set; }

        /// <summary>
        /// Returns null in three cases: UserDefined is null, its text is blank or whitespace, or
        /// parsing throws. The exception is discarded without logging, so a null result does not
        /// say which case happened. Only a successful parse writes the debug line.
        /// </summary>
        public OPAccDefSetting GetDefSetting()
        {
            if (!string.IsNullOrWhiteSpace(this.UserDefined?.ToString()))
            {
                try
                {
                    OPAccDefSetting setting = SerializationHelper.ScriptDeserialize<OPAccDefSetting>(this.UserDefined.ToString());
                    Serilog.Log.Logger.Debug("found game def setting");
                    return setting;

                }
                catch (Exception)
                {
                }

            }
            return null;
        }

        /// <summary>
        /// A null Areas yields an empty list, not null. Otherwise its text is parsed with no
        /// try/catch, so malformed area data throws to the caller.
        /// </summary>
        public List<OPGameAreaInfo> GetAreasInfo()
        {
            if (this.Areas == null)
            {
               return new List<OPGameAreaInfo>();
            }
            return SerializationHelper.ScriptDeserialize<List<OPGameAreaInfo>>(this.Areas.ToString());
        }

        /// <summary>
        /// Bound like the other properties even though it is declared after the methods.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "dnsConfig")]
        public OPDnsProxyConfig DnsConfig { get; set; }
    }
}
