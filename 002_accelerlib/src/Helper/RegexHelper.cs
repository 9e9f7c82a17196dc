using System;
using System.Text.RegularExpressions;

namespace accelerlib
{
    public static class RegexHelper
    {
        /// <summary>
        /// An absolute http or https address.
        /// </summary>
        public static bool IsUrl(string url)
        {
            return !string.IsNullOrWhiteSpace(url) && Regex.IsMatch(url, @"^https?://[^\s/?#]+[^\s]*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A mainland mobile number: 11 digits starting 13-19.
        /// </summary>
        public static bool IsPhoneNum(string phone)
        {
            return !string.IsNullOrWhiteSpace(phone) && Regex.IsMatch(phone, @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// 6 to 16 characters without spaces; msg says what is wrong.
        /// </summary>
        public static bool IsValidPassword(string password, out string msg)
        {
            msg = "";
            if (string.IsNullOrEmpty(password) || password.Length < 6 || password.Length > 16)
            {
                msg = "密码长度为6-16位";
                return false;
            }
            if (Regex.IsMatch(password, @"\s"))
            {
                msg = "密码不能包含空格";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The unescaped value of key in the url's query, null when absent.
        /// </summary>
        public static string GetQueryString(string key, string url)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(url))
                return null;
            Match m = Regex.Match(url, @"[?&]" + Regex.Escape(key) + @"=([^&#]*)");
            return m.Success ? Uri.UnescapeDataString(m.Groups[1].Value) : null;
        }
    }
}
