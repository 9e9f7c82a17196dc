using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace accelerlib
{
    /// <summary>
    /// JSON through Newtonsoft, so [JsonProperty] names are honoured; called both as static methods
    /// and as extensions.
    /// </summary>
    public static class SerializationHelper
    {
        public static string GetSerialization(this object o, Formatting f = Formatting.None, JsonSerializerSettings s = null)
        {
            return JsonConvert.SerializeObject(o, f, s);
        }

        /// <summary>
        /// Null, empty or blank text gives default(T) instead of throwing.
        /// </summary>
        public static T ScriptDeserialize<T>(this string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default;
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// True when the text parses as JSON.
        /// </summary>
        public static bool IsJson(this string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return false;
            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
