// Stand-in for Shadowsocks.Controller.Logging and LogLevel of the shadowsocks fork the client uses
// in web mode: log lines are handed to the subscribers.
using System;

namespace Shadowsocks.Controller
{
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR
    }

    public static class Logging
    {
        public static event Action<string, LogLevel> ShadowsocksLogEvent;

        internal static void Log(string msg, LogLevel level)
        {
            ShadowsocksLogEvent?.Invoke(msg, level);
        }
    }
}
