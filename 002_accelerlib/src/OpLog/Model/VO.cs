/*
 * Defines the JSON request body for event reporting: a user, a header of app and OS fields, and a
 * list of events. Each event's JSON "event" name is built from its opevent and the configured
 * BIConfig tag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Dynamic;

namespace accelerlib.OpLog.Model
{
    public class VoRequestBody
    {
        [JsonProperty("user")]
        public VoUser user { get; set; }

        [JsonProperty("header")]
        public VoHeader header { get; set; }

        [JsonProperty("events")]
        public List<VoEvent> events { get; set; }
    }

    public class VoUser
    {
        [JsonProperty("user_unique_id")]
        public string user_unique_id { get; set; }

        [JsonProperty("device_id")]
        public string device_id { get; set; }
    }


    public class VoHeader
    {
        [JsonProperty("app_name")]
        public string app_name { get; set; }

        [JsonProperty("app_channel")]
        public string app_channel { get; set; }

        [JsonProperty("app_version")]
        public string app_version { get; set; }

        [JsonProperty("os_name")]
        public string os_name { get; set; }

        [JsonProperty("os_version")]
        public string os_version { get; set; }

        /// <summary>
        /// Untyped, so it serializes as whatever object is assigned.
        /// </summary>
        [JsonProperty("custom")]
        public object custom { get; set; }
    }

    public class VoEvent
    {
        public string opevent { get; set; }
        [JsonProperty("event")]
        public string bievent { get => string.IsNullOrWhiteSpace(BIConfig.Instance.Tag) ? opevent : BIConfig.Instance.Tag + "_" + opevent; }

        [JsonProperty("params")]
        public string vo_params { get; set; }

        [JsonProperty("local_time_ms")]
        public string local_time_ms { set; get; }

        /// <summary>
        /// Base events return null here; subclasses can override it to supply a parameter object.
        /// </summary>
        public virtual object GetParamsItem()
        {
            return null;
        }
    }
}
