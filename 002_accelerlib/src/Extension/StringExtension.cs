/*
 * String and JToken helpers: masking an IP for display, a substring search that tolerates a null
 * source, a file check, letter case swapping, and reading JSON values without throwing, falling
 * back to a default.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace accelerlib.Extension
{
    public static class StringExtension
    {
        public static string FormatIP(this string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
                return ip;
            else
            {
                string[] secs = ip.Split('.');
                if (secs != null && secs.Count() == 4)
                {
                    return secs[0] + ".*.*." + secs[3];
                }
                else
                    return ip;
            }
        }

        public static bool ContainsEx(this string source, string toCheck, StringComparison comp)
        {
            if (source == null)
                return false;

            // An empty toCheck matches at index 0, so it returns true for any non-null source.
            return source.IndexOf(toCheck, comp) >= 0;
        }
        public static bool FileExist(this string path)
        {
            return System.IO.File.Exists(path);
        }

        public static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        public static string ReversalStr(this string str)
        {
            // Swaps the case of each letter and leaves other characters alone, so "aB1" becomes
            // "Ab1".
            return new string(str.Select(c => char.IsLetter(c) ? (char.IsUpper(c) ? char.ToLower(c) : char.ToUpper(c)) : c).ToArray());
        }

        /// <summary>
        /// Missing keys and empty arrays give defaultValue, and nested objects go through a text
        /// round trip into T. Any exception is logged and also yields defaultValue.
        /// </summary>
        public static T GetJSONValue<T>(this JToken jToken, string key, T defaultValue = default!)
        {
            try
            {
                var jVal = jToken[key];
                if (jVal == null)
                    return defaultValue;
                else if (jVal is JObject) //如果是一个对象，再反序列化
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jVal.ToString());
                }
                else if (jVal.Type == JTokenType.Array && jVal.Count() == 0) //如果是空数组，则返回默认值
                {
                    return defaultValue;
                }
                else
                    return jVal.ToObject<T>();
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod()!.Name);
                return defaultValue;
            }
        }
    }
}
