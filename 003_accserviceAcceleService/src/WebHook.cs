/*
 * Runs site acceleration through one process-wide ShadowsocksController, created lazily and shared
 * by every WebHook instance. Start(config) decodes the password through a native helper and builds
 * a non-global Shadowsocks configuration on a local port. It then attaches the log and
 * domain-relay handlers and starts the controller. The parameterless Start replays the stored
 * configuration, so it needs an earlier Start(config). Stop detaches the handlers and stops the
 * controller. Static helpers read and reset the current user's WinINet proxy settings in the
 * registry and tell WinINet about the change.
 */
using accelerlib;
using accelerlib.Extension;
using accservice.Model.Enum;
using Microsoft.Win32;
using Serilog;
using Shadowsocks.Controller;
using Shadowsocks.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using shadowsocks_cssharp;
using accservice.AcceleService.Model;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace accservice.AcceleService
{

    [SupportedOSPlatform("windows")]
    public class WebHook : IAccService
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first access creates a single
        /// controller. Because the field is static, stopping it from one instance stops it for all.
        /// </summary>
        private static readonly Lazy<ShadowsocksController> __instance = new Lazy<ShadowsocksController>(() => new ShadowsocksController());
        /// <summary>
        /// Hold the results of the two InternetSetOption calls made by ClosedProxy.
        /// </summary>
        private static bool _settingsReturn, _refreshReturn;
        /// <summary>
        /// WinINet option codes. ClosedProxy sends SETTINGS_CHANGED, then REFRESH, so running
        /// WinINet clients reload their proxy settings.
        /// </summary>
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        public const int INTERNET_OPTION_REFRESH = 37;
        /// <summary>
        /// Native routine that writes its result into the caller's StringBuilder. Start supplies a
        /// buffer with a capacity of 1024.
        /// </summary>
        [DllImport("ophelper.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DecrytoString")]
        private static extern IntPtr DecrytoString(string str2, [MarshalAs(UnmanagedType.LPStr)] StringBuilder str);

        [DllImport("wininet.dll", EntryPoint = "InternetSetOption")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// The first access to this property creates the controller.
        /// </summary>
        public static ShadowsocksController shadowsocksController => __instance.Value;

        public bool IsRun { get; private set; }
        public static bool SettingsReturn { get => _settingsReturn; set => _settingsReturn = value; }
        /// <summary>
        /// Disposing stops the shared static controller, which affects every WebHook instance.
        /// </summary>
        public void Dispose()
        {
            Stop();

        }

        public AccModeType GetAccType()
        {
            return AccModeType.WEB;
        }

        public Shadowsocks.Model.Configuration CurrentConfig { get; private set; }
        public WebHookConfig CurrentWebHookConfig { get; private set; }

        /// <summary>
        /// Reads the shared controller's counter directly, so the value covers all traffic that
        /// controller has relayed.
        /// </summary>
        public long GetInFlow()
        {
            return shadowsocksController?.InboundCounter ?? 0;
        }

        public long GetOutFlow()
        {
            return shadowsocksController?.OutboundCounter ?? 0;
        }

        public long TotalFlow()
        {
            // The + binds tighter than ??, so the two counters are added first and the 0 fallback
            // covers the whole sum. Example: 1000 out and 500 in give 1500.
            return shadowsocksController?.OutboundCounter + shadowsocksController?.InboundCounter ?? 0;
        }

        public AccStartStatus Start(IAccConfig config)
        {
            try
            {
                // The as cast yields null for any other IAccConfig type. The next dereference then
                // throws, and the catch returns IsStart false.
                var cfg = config as WebHookConfig;
                StringBuilder password = new StringBuilder(1024);
                // The decoded text is split on ':' and its third field (index 2) overwrites
                // cfg.password in place. Text with fewer than three fields throws
                // IndexOutOfRangeException, which is caught below as a failed start.
                DecrytoString(cfg.password, password);
                cfg.password = password.ToString().Split(":")[2];
                CurrentWebHookConfig = cfg;
                // Rules are logged only in super mode.
                if (AppHelper.IsSuperMode)
                {
                    Log.Logger.Information("site ruler->" + cfg.Ruler?.RulersToJson());
                }
                Shadowsocks.Model.Configuration configuration = new Shadowsocks.Model.Configuration()
                {
                    @global = false,
                    enabled = true,
                    configs = new List<Shadowsocks.Model.Server> { cfg },
                    localPort = NetworkHelper.GetAvailablePort(19871),
                    isVerboseLogging = false,
                };
                // Stored before the controller starts, so the parameterless Start can reuse it
                // after Stop.
                CurrentConfig = configuration;
                // Removed before being added, so starting twice without stopping keeps one
                // subscription each, which Stop removes.
                Logging.ShadowsocksLogEvent -= Logging_ShadowsocksLogEvent;
                Logging.ShadowsocksLogEvent += Logging_ShadowsocksLogEvent;
                shadowsocksController.DomainRelayEvent -= ShadowsocksController_DomainRelayEvent;
                shadowsocksController.DomainRelayEvent+= ShadowsocksController_DomainRelayEvent;
                shadowsocksController.Start(configuration, cfg.Ruler,cfg.ZmHead);
                Serilog.Log.Logger.Information($"site local port->{configuration.localPort} ip-> {configuration.configs.First().server.FormatIP()}:{configuration.configs.First().server_port}");
                // IsRun is set only after the controller's Start returns without throwing.
                IsRun = true;
             
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return new AccStartStatus() { IsStart=false};
            }

            return new AccStartStatus() { IsStart = true };
        }

        public AccStartStatus Start()
        {
            try
            {
                Logging.ShadowsocksLogEvent -= Logging_ShadowsocksLogEvent;
                Logging.ShadowsocksLogEvent += Logging_ShadowsocksLogEvent;
                // Passes the stored port through GetAvailablePort again and writes the result back
                // to CurrentConfig, so a restart can use a different port. Before any
                // Start(config), CurrentConfig is null; the resulting exception is caught and
                // reported as IsStart false.
                CurrentConfig.localPort = NetworkHelper.GetAvailablePort(CurrentConfig.localPort);
                shadowsocksController.DomainRelayEvent -= ShadowsocksController_DomainRelayEvent;
                shadowsocksController.DomainRelayEvent += ShadowsocksController_DomainRelayEvent;
                shadowsocksController.Start(CurrentConfig, CurrentWebHookConfig.Ruler, CurrentWebHookConfig.ZmHead);
                Log.Logger.Information("open webhook");
                IsRun = true;
                return new AccStartStatus() { IsStart = true };
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return new AccStartStatus() { IsStart = false };
            }
        }

        /// <summary>
        /// Reports a proxy as on when AutoConfigURL is non-blank or ProxyEnable parses to 1. A
        /// missing ProxyEnable parses to 0. If the key is missing, OpenSubKey returns null,
        /// GetValue throws, and the exception is logged and yields false.
        /// </summary>
        public static bool GetSystemProxyStatus()
        {
            try
            {
                using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                object autoConfigUrl = registryKey.GetValue("AutoConfigURL");
                object proxyEnableValue = registryKey.GetValue("ProxyEnable");
                int.TryParse(proxyEnableValue?.ToString(), out int proxyEnable);
                return !string.IsNullOrWhiteSpace(autoConfigUrl?.ToString()) || (proxyEnable == 1);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(GetSystemProxyStatus));
            }

            return false;
        }

        public static bool IsCurrentAccProxySetting(string proxyServer)
        {
            try
            {
                using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                object proxyRegValue = registryKey.GetValue("ProxyServer");
                if (string.IsNullOrWhiteSpace(proxyRegValue?.ToString()))
                {
                    object value = registryKey.GetValue("AutoConfigURL");
                    if (value != null)
                    {
                        var url = new Uri(value.ToString());
                        proxyRegValue = $"{url.Host}:{url.Port}";

                    }

                }
                return proxyRegValue?.ToString() == proxyServer;

            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(GetSystemProxyStatus));
            }

            return false;
        }

        /// <summary>
        /// Clears ProxyEnable, ProxyServer and AutoConfigURL for the current user without checking
        /// who set them. Errors are logged as warnings and not rethrown.
        /// </summary>
        public static void ClosedProxy()
        {
            try
            {
                using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                registryKey.SetValue("ProxyEnable", 0);
                registryKey.SetValue("ProxyServer", "");
                registryKey.SetValue("AutoConfigURL", "");
                SettingsReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                _refreshReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(ClosedProxy));
            }

        }


        /// <summary>
        /// Blank messages are dropped, DEBUG is forwarded only in super mode, and any other
        /// unlisted level is ignored.
        /// </summary>
        private void Logging_ShadowsocksLogEvent(string msg, LogLevel level)
        {
            if (msg.IsNullOrWhiteSpace()) return;

            switch (level)
            {
                case LogLevel.INFO:
                    Log.Logger.Information(msg);
                    break;
                case LogLevel.DEBUG:
                    if (AppHelper.IsSuperMode)
                        Log.Logger.Debug(msg);
                    break;
                case LogLevel.WARN:
                    Log.Logger.Warning(msg);
                    break;
                case LogLevel.ERROR:
                    Log.Logger.Error(msg);
                    break;
            }
        }

        /// <summary>
        /// Logs each domain the controller reports through DomainRelayEvent, prefixed with "site
        /// -&gt; ".
        /// </summary>
        private void ShadowsocksController_DomainRelayEvent(string domain)
        {
            Log.Logger.Information("site -> "+domain);
        }


        /// <summary>
        /// Always returns true. It keeps CurrentConfig and CurrentWebHookConfig, which the
        /// parameterless Start reuses.
        /// </summary>
        public bool Stop()
        {
            if (shadowsocksController != null)
            {
                shadowsocksController.DomainRelayEvent -= ShadowsocksController_DomainRelayEvent;
            }
            
            Logging.ShadowsocksLogEvent -= Logging_ShadowsocksLogEvent;
            shadowsocksController?.Stop();
            Log.Logger.Information("stop webhook");
            IsRun = false;
            return true;
        }




    }
}
