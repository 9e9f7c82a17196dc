/*
 * Holds one process-wide set of analytics settings behind a lazily created singleton. SetConfig
 * does partial updates: each argument replaces its property only when it is not null, empty or
 * whitespace. Values from earlier calls or the defaults therefore stay in place, and a blank
 * argument can never clear a value.
 */
using System;

namespace accelerlib.OpLog
{
    public class BIConfig
    {
        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses thread-safe creation, so the first read of
        /// Instance builds the single object even under concurrent access.
        /// </summary>
        private static readonly Lazy<BIConfig> instance = new Lazy<BIConfig>(() => new BIConfig());

        public static BIConfig Instance { get => instance.Value; }

        /// <summary>
        /// Tag and UserIDTag have no default and stay null until SetConfig supplies a non-blank
        /// value for them.
        /// </summary>
        public string Tag { get; private set; }

        public string UserIDTag { get; private set; }
        #endregion
        public void SetConfig(
            string appKey = "",
            string host = "",
            string appName = "",
            string tag = "",
            string userid_tag = "")
        {
            if (!string.IsNullOrWhiteSpace(appKey))
            {
                AppKey = appKey;
            }
            if (!string.IsNullOrWhiteSpace(host))
            {
                Host = host;
            }
            if (!string.IsNullOrWhiteSpace(appName))
            {
                AppName = appName;
            }
            if (!string.IsNullOrWhiteSpace(tag))
            {
                Tag = tag;
            }
            if (!string.IsNullOrWhiteSpace(userid_tag))
            {
                UserIDTag = userid_tag;
            }
        }

        public string AppKey { get; private set; } = "YOUR_APP_KEY";
        public string Host { get; private set; } = "https://analytics.example";
        public string AppName { get; private set; } = "ourplaypc";
    }
}
