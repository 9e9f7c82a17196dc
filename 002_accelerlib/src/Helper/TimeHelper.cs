using System;

namespace accelerlib
{
    public static class TimeHelper
    {
        /// <summary>
        /// Unix time in milliseconds.
        /// </summary>
        public static long GetLocalTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Unix time in seconds, the value the requests encrypt into time/td.
        /// </summary>
        public static long GetALNetTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Unix seconds to local time.
        /// </summary>
        public static DateTime GetDateTimeSeconds(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
        }
    }
}
