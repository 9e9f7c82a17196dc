using accelerlib.NetService;
using accelerlib.NetService.Model;
using Microsoft.Win32;
using Serilog;
using Serilog.Core;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;

namespace accelerlib
{
    /// <summary>
    /// Facts about the running program (version, names, channels, device id, folders) and the
    /// helpers the proxy controllers share. Nothing here touches WPF.
    /// </summary>
    public static class AppHelper
    {
        /// <summary>
        /// Channel number used when the installer left none.
        /// </summary>
        public const int DefaultChannel = 810003;

        /// <summary>
        /// HKCU key where the installer writes the channels (values Channel, ScChannel, OChannel,
        /// OScChannel).
        /// </summary>
        public const string ChannelRegistryKey = @"Software\op";

        /// <summary>
        /// Folder under the user's application data that holds the settings store and caches; the
        /// client and the updater share it.
        /// </summary>
        public const string ConfigFolderName = "op";

        public static bool IsSuperMode { get; set; }

        static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppHelper).Assembly;

        /// <summary>
        /// File version of the entry assembly, e.g. "1.2.3.0".
        /// </summary>
        public static string GetVersion()
        {
            return App.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? App.GetName().Version?.ToString() ?? "1.0.0.0";
        }

        /// <summary>
        /// The version as one number: major * 10000 + minor * 100 + build, e.g. 1.2.3.0 gives 10203.
        /// </summary>
        public static int GetVersionNumber()
        {
            Version v = Version.TryParse(GetVersion(), out var parsed) ? parsed : new Version(1, 0);
            return v.Major * 10000 + v.Minor * 100 + Math.Max(v.Build, 0);
        }

        public static string GetProductName()
        {
            return App.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? App.GetName().Name;
        }

        public static string GetCompanyName()
        {
            return App.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
        }

        /// <summary>
        /// %APPDATA%\op (created if missing), without a trailing separator.
        /// </summary>
        public static string GetConfigPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConfigFolderName);
            Directory.CreateDirectory(path);
            return path;
        }

        static readonly Lazy<RegChannelInfo> channelInfo = new(ReadChannels);

        static RegChannelInfo ReadChannels()
        {
            RegChannelInfo info = new();
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    using RegistryKey key = Registry.CurrentUser.OpenSubKey(ChannelRegistryKey);
                    info.MainChannel = key?.GetValue("Channel")?.ToString();
                    info.ScChannel = key?.GetValue("ScChannel")?.ToString();
                    info.OChannel = key?.GetValue("OChannel")?.ToString();
                    info.OScChannel = key?.GetValue("OScChannel")?.ToString();
                }
                catch (Exception e)
                {
                    Log.Warning("read channel failed->" + e.Message);
                }
            }
            info.MainChannel = string.IsNullOrWhiteSpace(info.MainChannel) ? DefaultChannel.ToString() : info.MainChannel;
            info.ScChannel = string.IsNullOrWhiteSpace(info.ScChannel) ? "0" : info.ScChannel;
            info.OChannel = string.IsNullOrWhiteSpace(info.OChannel) ? info.MainChannel : info.OChannel;
            info.OScChannel = string.IsNullOrWhiteSpace(info.OScChannel) ? info.ScChannel : info.OScChannel;
            return info;
        }

        public static string GetChannel() => channelInfo.Value.MainChannel;

        public static string GetSecondChannel() => channelInfo.Value.ScChannel;

        /// <summary>
        /// The channel of the first install; the current one when none was recorded.
        /// </summary>
        public static string GetOriginalChannel() => channelInfo.Value.OChannel;

        public static string GetOriginalScChannel() => channelInfo.Value.OScChannel;

        /// <summary>
        /// The channel as a number; op_channel when it is not one.
        /// </summary>
        public static int GetChannelNumber(int op_channel = DefaultChannel)
        {
            return int.TryParse(GetChannel(), out int channel) ? channel : op_channel;
        }

        public static int GetSecondChannelNumber()
        {
            return int.TryParse(GetSecondChannel(), out int channel) ? channel : 0;
        }

        static readonly object deviceLock = new();
        static string deviceId;

        /// <summary>
        /// The device id kept in the settings store ("device_id"); when there is none yet the
        /// device is registered once (NetGetDeviceID) and the answer stored. "" while registration
        /// fails; the next call tries again.
        /// </summary>
        public static string GetDeviceId()
        {
            lock (deviceLock)
            {
                if (OPNetGlobalSetting.MK != null && OPNetGlobalSetting.MK.TryGetString("device_id", out string stored) && !string.IsNullOrEmpty(stored))
                    return stored;
                if (string.IsNullOrEmpty(deviceId))
                {
                    NetGetDeviceID net = new();
                    net.Fire();
                    deviceId = net.DeviceInfo?.DeviceID;
                    if (string.IsNullOrEmpty(deviceId))
                        return "";
                }
                OPNetGlobalSetting.MK?.TrySet("device_id", deviceId);
                return deviceId;
            }
        }

        /// <summary>
        /// A process for a helper program: no shell, no window, output and error redirected
        /// (callers set FileName/Arguments and call BeginOutputReadLine).
        /// </summary>
        public static Process GetProcess()
        {
            Process process = new();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.Arguments = "";
            return process;
        }

        public static readonly string SSLocalLogPath = Path.Combine("logs", "sslocal.log");
        public static readonly string DnsLocalLogPath = Path.Combine("logs", "dnslocal.log");

        static Logger ssLocalLogger;
        static Logger dnsLocalLogger;

        /// <summary>
        /// Output of the local proxy processes, in logs\sslocal.log.
        /// </summary>
        public static ILogger SSLocalLogger => ssLocalLogger ??= LocalLogger(SSLocalLogPath);

        /// <summary>
        /// Output of the local DNS proxy, in logs\dnslocal.log.
        /// </summary>
        public static ILogger DnsLocalLogger => dnsLocalLogger ??= LocalLogger(DnsLocalLogPath);

        static Logger LocalLogger(string path)
        {
            // shared: the file stays open for other writers, so Clear* can truncate it under the sink.
            return new LoggerConfiguration().MinimumLevel.Debug().WriteTo.File(path, shared: true).CreateLogger();
        }

        public static void ClearSSlocalLoger() => Truncate(SSLocalLogPath);

        public static void ClearDnsLocalLoger() => Truncate(DnsLocalLogPath);

        static void Truncate(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using FileStream stream = new(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    stream.SetLength(0);
                }
            }
            catch (Exception e)
            {
                Log.Warning("clear " + path + " failed->" + e.Message);
            }
        }

        static bool needReportAutoLogin = true;

        /// <summary>
        /// Whether the automatic login of this run is still to be reported (true until set false).
        /// </summary>
        public static bool IsNeedReportAutoLogin() => needReportAutoLogin;

        public static void SetReportAutoLoginStatus(bool status) => needReportAutoLogin = status;

        static IntPtr currentAppNativeWindowHandle;

        /// <summary>
        /// The hidden native window that receives the client's messages (the updater closes the
        /// client through it).
        /// </summary>
        public static void SetCurrentAppNativeWindowHandle(IntPtr handle) => currentAppNativeWindowHandle = handle;

        public static IntPtr GetCurrentAppNativeWindowHandle() => currentAppNativeWindowHandle;

        /// <summary>
        /// Asks the back end for a newer version; when one is offered, starts a temp copy of
        /// updater.exe with the UpdaterModel JSON as its one argument. True only when the updater started.
        /// </summary>
        public static bool UpdateVersion(string channel, string subChannel, string version, string branch, string uid = "")
        {
            try
            {
                var net = new NetUpdate(version, channel, branch, subChannel);
                net.Fire();
                var info = net.Info;
                if (net.OPRes?.Code != 1 || string.IsNullOrWhiteSpace(info?.Url))
                    return false;

                var dir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
                var temp_publicpath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
                var umd = new UpdaterModel()
                {
                    AppName = "opstart.exe",
                    InstallerURL = Convert.ToBase64String(Encoding.UTF8.GetBytes(info.Url)),
                    InstallerCheckSum = info.MD5,
                    UID = uid,
                    InstallPath = Convert.ToBase64String(Encoding.UTF8.GetBytes(dir)),
                    UpdateStr = info.Content,
                    VerStr = info.VerName,
                    TempUpdatePath = Convert.ToBase64String(Encoding.UTF8.GetBytes(temp_publicpath)),
                    Handel = GetCurrentAppNativeWindowHandle().ToString(),
                    WaitTime = 5000,
                };
                Directory.CreateDirectory(temp_publicpath);
                var helperFile = Path.Combine(temp_publicpath, "updater.exe");
                File.Copy(Path.Combine(dir, "updater.exe"), helperFile);

                var p = new Process();
                p.StartInfo.FileName = helperFile;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.ArgumentList.Add(umd.GetSerialization());
                return p.Start();
            }
            catch (Exception err)
            {
                Log.Error(err, "update version");
                return false;
            }
        }

        static HashSet<string> resourceKeys;

        /// <summary>
        /// True when the entry assembly's WPF resources (*.g.resources) hold the name: a key
        /// ("resources/a.png"), its file name ("a.png") or a pack URI ending in it.
        /// </summary>
        public static bool ResourceExists(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;
            resourceKeys ??= ReadResourceKeys();
            string n = name.ToLower().Replace('\\', '/');
            int component = n.IndexOf("component/", StringComparison.Ordinal);
            if (component >= 0)
                n = n[(component + "component/".Length)..];
            n = n.TrimStart('/');
            return resourceKeys.Contains(n) || resourceKeys.Any(k => k.EndsWith("/" + n, StringComparison.Ordinal));
        }

        static HashSet<string> ReadResourceKeys()
        {
            HashSet<string> keys = new();
            try
            {
                Assembly app = App;
                foreach (string res in app.GetManifestResourceNames().Where(r => r.EndsWith(".g.resources")))
                {
                    using Stream stream = app.GetManifestResourceStream(res);
                    using ResourceReader reader = new(stream);
                    var entries = reader.GetEnumerator();
                    while (entries.MoveNext())
                        keys.Add(entries.Key.ToString().ToLower());
                }
            }
            catch (Exception e)
            {
                Log.Warning("read resources failed->" + e.Message);
            }
            return keys;
        }
    }
}
