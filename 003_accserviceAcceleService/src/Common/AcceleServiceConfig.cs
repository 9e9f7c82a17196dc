using System;
using System.IO;

namespace accservice.AcceleService.Common
{
    /// <summary>
    /// Settings of the acceleration backends.
    /// </summary>
    public class AcceleServiceConfig
    {
        public static AcceleServiceConfig Instance { get; } = new AcceleServiceConfig();

        /// <summary>
        /// The local proxy program, installed beside the client.
        /// </summary>
        public string ProxyExe { get; set; } = Path.Combine(AppContext.BaseDirectory, "opproxy.exe");
    }
}
