/*
 * Starts the WPF client. Main sets up Serilog and lets only one copy run. It then clears old zip
 * and log files, ensures firewall rules for the program and its proxy, and loads back-end hosts
 * and request settings from the settings store. Finally it builds App, hooks exception handlers
 * and runs it. On startup App shows a splash window and runs UpdateVersion on a pool thread,
 * keeping the splash up for at least two seconds and then closing it with the check's outcome. On
 * exit, StopAcc is called if AccServiceVM is RUNNING, then the settings store is disposed and the
 * log flushed.
 */
using accelerlib;
using accelerlib.NetService;
using welrario.MVVM;
using welrario.MVVM.Model;
using welrario.MVVM.Model.Enum;
using welrario.Model.Enum;
using welrario.OPWIN;
using welrario.UI.Converter;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WindowsFirewallHelper;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using accelerlib.Model;
using Alampy.ManagedMmkv;

namespace welrario
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private NativeWindow AppNativeWindow;  // 创建窗口后可以获取窗口的句柄

        /// <summary>
        /// Runs on Main's STA thread before InitializeComponent, so the NativeWindow and the
        /// dispatcher helper are set up on the thread that later calls Run.
        /// </summary>
        public App()
        {
            AppNativeWindow = new NativeWindow();
            accelerlib.DispatcherHelper.Initialize();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Shown on the UI thread before the update check starts, and closed later from the
            // pool thread below.
            SplashScreenWin splashScreen = new SplashScreenWin();
            splashScreen.Show();
            //主线程通知UI线程 UI线程阻止用户操作 UI线程停止阻止用户操作

            ThreadPool.QueueUserWorkItem(state =>
            {
                // Runs on a pool thread so the splash stays responsive while the update check
                // blocks; the stopwatch times only that check.
                Stopwatch sw = new Stopwatch();
                sw.Start();
                bool shutDown = accelerlib.AppHelper.UpdateVersion(accelerlib.AppHelper.GetChannel(),
                    accelerlib.AppHelper.GetSecondChannel(), accelerlib.AppHelper.GetVersion(),
                    "beta", "");
                sw.Stop();
                try
                {
                    // Keeps the splash up for at least 2000 ms in total: a check taking 500 ms
                    // leads to a 1500 ms sleep, and one taking 3000 ms leads to no sleep.
                    long SetSplashShowTime = 2000;
                    long elapsed = sw.ElapsedMilliseconds;
                    if (elapsed < SetSplashShowTime)
                    {
                        Thread.Sleep((int)(SetSplashShowTime - elapsed));
                    }
                }
                catch { }
                // Called from the pool thread, not the UI thread; the argument is true unless
                // UpdateVersion returned true.
                splashScreen.CloseSplashScreenWin(shutDown != true);
            });
        }
    }

    /// <summary>
    /// Holds Main and the static helpers it calls at startup and shutdown.
    /// </summary>
    internal class EntryPoing
    {
        /// <summary>
        /// Name of the mutex that marks a running copy.
        /// </summary>
        private const string AppKey = "5D0C3F4E-7A8B-4C6E-9F21-3B7D2E8A1C54";

        /// <summary>
        /// FindWindowEx and GetWindowThreadProcessId locate the running copy's window; PostMessage
        /// sends it the activate message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [STAThread]
        public static void Main(string[] args)
        {
            // First, so everything after it is logged. The log folder is relative to the current
            // directory.
            SetLog();
            // A second start only wakes the running copy (its NativeWindow shows the main window).
            if (MutexHelper.SingletonPattern(AppKey))
            {
                // No App exists yet, so this process owns no window and only other copies' windows
                // can match; CloseAndFlush empties the async log buffer before returning.
                NotifyRunningInstance(AppMsgEnum.WM_ActivateWIN);
                Serilog.Log.CloseAndFlush();
                return;
            }
            // Cleanup and firewall setup happen only in the copy that keeps running.
            ClearLogZip();
            FireWallRulesAdd();

            // The settings store and the request settings every net call reads.
            OPNetGlobalSetting.SetMmkv(new Mmkv(Path.Combine(AppHelper.GetConfigPath(), "settings.json")));
            // Back-end hosts from the store when it has them (README, "Run"); else the defaults stay.
            var mk = OPNetGlobalSetting.MK;
            OPNetBase.Host = mk.GetStringOrDefault("host", OPNetBase.Host);
            OPNetBase.FixedHost = mk.GetStringOrDefault("fixed_host", OPNetBase.FixedHost);
            OPNetBase.MessageHost = mk.GetStringOrDefault("message_host", OPNetBase.MessageHost);
            OPNetBase.JFMessageHost = mk.GetStringOrDefault("jf_message_host", OPNetBase.JFMessageHost);
            // Unlike the hosts above, the BI host falls back to an empty string rather than to an
            // existing value.
            BIConfig.Instance.SetConfig(host: mk.GetStringOrDefault("bi_host", ""));
            // user_id is 0 when no user_rid has been stored.
            OPNetGlobalSetting.OPSettingIni(AppHelper.GetVersion(), AppHelper.GetProductName(),
                app_channel: AppHelper.GetChannelNumber(),
                app_ver_number: AppHelper.GetVersionNumber(),
                user_id: OPNetGlobalSetting.MK.GetInt32OrDefault("user_rid", 0),
                channel_name: AppHelper.GetChannel(),
                second_channel_name: AppHelper.GetSecondChannel(),
                original_channel_name: AppHelper.GetOriginalChannel());

            // The NativeWindow (target of the activate and close messages) and the UI dispatcher
            // are set up here.
            App app = new App();
            // Handlers are hooked before InitializeComponent and Run, so exceptions raised while
            // loading resources or in OnStartup are already logged.
            Err_Hook(app);
            app.Exit += App_Exit;
            app.InitializeComponent();
            // OnStartup shows the splash and runs the update check.
            app.Run();
        }

        /// <summary>
        /// Posts msg to the running copy's NativeWindow: the top-level windows captioned with the
        /// company name that belong to a process of this program (its main window may carry the
        /// same caption; it ignores the message).
        /// </summary>
        private static void NotifyRunningInstance(AppMsgEnum msg)
        {
            // Windows are matched by process name, not by path, so a copy of the same executable
            // name started from another folder also receives the message.
            string processName = Process.GetCurrentProcess().ProcessName;
            IntPtr hwnd = IntPtr.Zero;
            // A zero parent walks top-level windows; passing the last hit as hWndChildAfter
            // resumes the search after it, and the loop ends when zero comes back. Every matching
            // window gets the message, not only the first.
            while ((hwnd = FindWindowEx(IntPtr.Zero, hwnd, null, AppHelper.GetCompanyName())) != IntPtr.Zero)
            {
                GetWindowThreadProcessId(hwnd, out uint pid);
                try
                {
                    if (Process.GetProcessById((int)pid).ProcessName == processName)
                    {
                        // PostMessage queues the message without waiting, so this copy can exit at
                        // once.
                        PostMessage(hwnd, (uint)msg, IntPtr.Zero, IntPtr.Zero);
                    }
                }
                catch (ArgumentException)
                {
                    // The process has just ended.
                }
            }
        }

        /// <summary>
        /// This switch sets the effective minimum level. ControlledBy in SetLog overrides the
        /// Verbose call before it, so Debug and Verbose events are dropped until this switch's
        /// MinimumLevel is lowered at runtime.
        /// </summary>
        public static LoggingLevelSwitch LogSwitch = new LoggingLevelSwitch(LogEventLevel.Information);

        /// <summary>
        /// Files roll daily, with the day appended to log-. Because rollOnFileSizeLimit is false, a
        /// file stops taking events at 1 GiB (1,073,741,824 bytes). Files older than two days are
        /// removed even though 31 are allowed by count. Shared lets two copies write one file, and
        /// with blockWhenFull false, events are dropped once 500 are queued.
        /// </summary>
        public static void SetLog()
        {
            // 全局日志等级
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.Async(config => config.File(@"logs\log-.log",
                            restrictedToMinimumLevel: LogEventLevel.Verbose,
                            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                            encoding: Encoding.UTF8,
                            rollingInterval: RollingInterval.Day,
                            rollOnFileSizeLimit: false,
                            fileSizeLimitBytes: 1 * 1024 * 1024 * 1024,
                            retainedFileCountLimit: 31,
                            shared: true,
                            retainedFileTimeLimit: TimeSpan.FromDays(2)), bufferSize: 500, blockWhenFull: false).MinimumLevel.ControlledBy(LogSwitch).CreateLogger();
        }

        //程序启动后清理旧的压缩包和日志文件
        private static void ClearLogZip()
        {
            // Paths are relative to the current directory, like the log folder in SetLog. Only zip
            // files inside logs are removed there, so the daily log files in that folder stay.
            string logPath = Directory.GetCurrentDirectory() + @"\logs\";
            string currpath = Directory.GetCurrentDirectory() ?? "";
            // One try covers all three loops: the first failure, such as a missing logs folder or
            // a locked file, silently ends the cleanup and leaves the remaining files.
            try
            {
                foreach (string zippath in Directory.GetFiles(logPath, @"*.zip"))
                {
                    File.Delete(zippath);
                }

                foreach (string zip in Directory.GetFiles(currpath, @"*.zip", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(zip);
                }

                foreach (string path in Directory.GetFiles(currpath, @"*.log", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(path);
                }
            }
            catch
            { }
        }

        //添加防火墙规则
        private static void FireWallRulesAdd()
        {
            try
            {
                // Nothing is changed when the Windows Firewall service is not running.
                if (!FirewallManager.IsServiceRunning)
                    return;
                string op_filename = Process.GetCurrentProcess().MainModule.FileName;
                // The proxy executable's path is built from the folder of this process's own
                // executable.
                string opproxy_filename = Path.GetDirectoryName(op_filename) + "\\opproxy.exe";
                //查找应用程序入站规则是否添加过
                IFirewallRule op_in_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "ourplay" && r.Direction == FirewallDirection.Inbound);
                #region 防火墙规则对操作程序 入站规则
                // All four blocks follow one pattern. A rule is looked up by name and direction;
                // if none exists, an allow rule is created for the Domain, Private and Public
                // profiles. An existing rule whose ApplicationName differs from the current path,
                // e.g. after the program has moved, is repointed. Only the first match per name
                // and direction is checked.
                if (op_in_rule == null)
                {
                    //添加规则
                    var opin = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "ourplay",
                                FirewallAction.Allow, op_filename);
                    opin.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(opin);
                    Log.Logger.Information("add firewall ourplay in_rule");
                }
                else
                {
                    if (op_in_rule.ApplicationName.Equals(op_filename))
                    {
                        Log.Logger.Information("firewall ourplay in_rule exist");
                    }
                    else
                    {
                        // The existing rule object is changed; no second rule with this name and
                        // direction is added.
                        op_in_rule.ApplicationName = op_filename;
                        Log.Logger.Information("firewall ourplay in_rule path changed");
                    }
                }
                #endregion
                //查找应用程序出站规则是否添加过
                IFirewallRule op_out_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "ourplay" && r.Direction == FirewallDirection.Outbound);
                #region 防火墙规则对操作程序 出站规则
                // Outbound uses the same rule name as inbound; the direction in the lookup keeps
                // the two apart.
                if (op_out_rule == null)
                {
                    //添加规则
                    var opout = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "ourplay",
                                FirewallAction.Allow, op_filename);
                    opout.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(opout);
                    Log.Logger.Information("add firewall ourplay out_rule");
                }
                else
                {
                    if (op_out_rule.ApplicationName.Equals(op_filename))
                    {
                        Log.Logger.Information("firewall ourplay out_rule exist");
                    }
                    else
                    {
                        op_out_rule.ApplicationName = op_filename;
                        Log.Logger.Information("firewall ourplay out_rule path changed");
                    }
                }
                #endregion



                //查找应用程序入站规则是否添加过
                IFirewallRule proxy_in_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "opproxy" && r.Direction == FirewallDirection.Inbound);
                #region opproxy.exe proxyip 防火墙规则对操作程序 入站规则
                // The proxy pair repeats the pattern with its own rule name and the proxy path.
                if (proxy_in_rule == null)
                {
                    //添加规则
                    var opproxyin = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "opproxy",
                    FirewallAction.Allow, opproxy_filename);
                    opproxyin.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(opproxyin);
                    Log.Logger.Information("add firewall opproxy in_local_rule");
                }
                else
                {
                    if (proxy_in_rule.ApplicationName.Equals(opproxy_filename))
                    {
                        Log.Logger.Information("firewall opproxy in_local_rule exist");
                    }
                    else
                    {
                        proxy_in_rule.ApplicationName = opproxy_filename;
                        Log.Logger.Information("firewall opproxy in_local_rule path changed");
                    }
                }
                #endregion

                //查找应用程序出站规则是否添加过
                IFirewallRule proxy_out_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == "opproxy" && r.Direction == FirewallDirection.Outbound);
                #region opproxy.exe proxyip 防火墙规则对操作程序 出站规则
                if (proxy_out_rule == null)
                {
                    //添加规则
                    var opproxyout = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, "opproxy",
                     FirewallAction.Allow, opproxy_filename);
                    opproxyout.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(opproxyout);
                    Log.Logger.Information("add firewall opproxy out_local_rule");
                }
                else
                {
                    if (proxy_out_rule.ApplicationName.Equals(opproxy_filename))
                    {
                        Log.Logger.Information("firewall opproxy out_local_rule exist");
                    }
                    else
                    {
                        proxy_out_rule.ApplicationName = opproxy_filename;
                        Log.Logger.Information("firewall opproxy out_local_rule path changed");
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, including one from a lookup, is logged with this method's name and
                // skips every block after it; startup carries on.
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Runs when the WPF app exits. IsInit false means the view models were never set up, and
        /// the log labels that case an update exit.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private async static void App_Exit(object sender, ExitEventArgs e)
        {
            if (ViewModelLocator.IsInit)
            {
                // The null-conditional makes a null AccServiceVM count as not running.
                if (ViewModelLocator.AccServiceVM?.GameAccStatus == AccStatus.RUNNING)
                {
                    Log.Logger.Information("app exit stop acc");
                    // The action type is UserClose when CloseType is close_button, and AppExit
                    // otherwise.
                    ViewModelLocator.AccServiceVM.StopAcc(ViewModelLocator.AccServiceVM.CurrentAccGame, ViewModelLocator.AccServiceVM.CurrentNodeInfo, ViewModelLocator.AccServiceVM.CurrentAccArea, new AppErrInfo()
                    {
                        ErrType = AppErrType.None
                    }, new BIGameAccImportInfo()
                    {
                        current_page = BusinessObjectConverters.GetBIPage(BusinessObjectConverters.GetCurrentPage()),
                        action_type = ViewModelLocator.MainVM.CloseType == AppCloseType.close_button ? EnumHelper.GetDescription(BIAccActionType.UserClose) : EnumHelper.GetDescription(BIAccActionType.AppExit),
                    });
                }
                Log.Logger.Information("app exit");
            }
            else
            {
                Log.Logger.Information("app update exit");
            }

            // The store is disposed and the log flushed last. After CloseAndFlush, Serilog's
            // static logger discards any further events.
            OPNetGlobalSetting.MK.Dispose();
            Serilog.Log.CloseAndFlush();
        }

        /// <summary>
        /// Registers process-wide handlers; the dispatcher handler is added only for a non-null
        /// app.
        /// </summary>
        private static void Err_Hook(App app)
        {
            //https证书校验
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback((sender, cert, chain, error) =>
            {
                // A server certificate is accepted only when there are no policy errors.
                return error == SslPolicyErrors.None;
            });
            TaskScheduler.UnobservedTaskException += (sender, err) =>
            {
                Log.Logger.Error(err.Exception, "unobserved_task");
                // Marking the exception observed after logging keeps the runtime from escalating
                // it.
                err.SetObserved();
            };
            if (app != null)
            {
                app.DispatcherUnhandledException += (sender, e) =>
                {
                    Log.Logger.Error(e.Exception, "dispatcher_unhandled");
                    // Handled = true keeps the dispatcher, and so the app, running after a
                    // UI-thread exception.
                    e.Handled = true;
                };
            }
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                // ExceptionObject need not be an Exception; in that case only the flush, dump and
                // message box happen.
                if (e.ExceptionObject is Exception unhandledException)
                {
                    Log.Logger.Error(unhandledException, "unhandled");
                }
                // The log is flushed before the dump and message box, so the entry is written even
                // if the process ends while the box is open; the runtime ends the process after
                // this handler returns.
                Serilog.Log.CloseAndFlush();
                DumpHelper.WriteDump($"unhandled_{TimeHelper.GetLocalTimestamp()}.dmp");
                MessageBox.Show("程序异常退出请将日志发送给开发人员");
            };
        }
    }
}
