using accservice.AcceleService.Model;
using Microsoft.Win32;
using Serilog;
using System;

namespace accservice.AcceleService
{
    /// <summary>
    /// Checks the netfilter2 driver the redirector needs before it is started.
    /// </summary>
    public class NetfilterSetupServer
    {
        public const string DriverName = "netfilter2";

        /// <summary>
        /// None when the driver service is registered (or on a platform without it); otherwise
        /// NotFoundNetfilter, or Err when the check itself fails.
        /// </summary>
        public NetFilterStatus SetupDirver()
        {
            if (!OperatingSystem.IsWindows())
            {
                return NetFilterStatus.None;
            }

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + DriverName))
                {
                    if (key == null)
                    {
                        Log.Logger.Error("driver not found " + DriverName);
                        return NetFilterStatus.NotFoundNetfilter;
                    }
                }
                return NetFilterStatus.None;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, nameof(SetupDirver));
                return NetFilterStatus.Err;
            }
        }
    }
}
