/*
 * Starts the updater: it sets up logging, ends at once if SingletonPattern reports another
 * instance, and goes on only with exactly one argument. That argument is a serialized UpdaterModel
 * whose URL and path fields are Base64 UTF-8 text. Processes named "op" running from the install
 * directory are waited on and may be sent a close message. The decoded values then fill the shared
 * MainViewModel, and the URL and install path are checked. Only after that does the WPF App run,
 * and MainWindow starts the download from that view model once it has loaded.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Reflection;
using updater.Tools;
using update.ViewModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using update.Tools;
using accelerlib;
using accelerlib.NetService.Model;
using Newtonsoft.Json;

namespace update
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }


    class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ConfigHelper.SetCurrentAssmbly(Assembly.GetEntryAssembly());

            Tools.ErrorHelper error = new Tools.ErrorHelper(ConfigHelper.GetConfigPath() + "\\updater_error\\");

            string localLogPath = ConfigHelper.GetConfigPath() + "\\update.log";
            Tools.LogHelper.SetLogLevel(LogLevel.Debug);

            // Main ends here, before reading any argument, when SingletonPattern returns true for
            // the Unique key.
            if (MutexHelper.SingletonPattern(EntryPoint.Unique))
                return;

            // Always false, so the branch depends only on getting exactly one argument; otherwise
            // Main ends without showing a window.
            bool forceUpdate = false;

            if (args != null && args.Length == 1 || forceUpdate)
            {
                UpdaterModel model = SerializationHelper.ScriptDeserialize<UpdaterModel>(args[0]);
                // A field that is not valid Base64 throws FormatException here, before any process
                // is touched.
                string installerURL = Encoding.UTF8.GetString(Convert.FromBase64String(model.InstallerURL));
                string installPath = Encoding.UTF8.GetString(Convert.FromBase64String(model.InstallPath));
                var updatePath = Encoding.UTF8.GetString(Convert.FromBase64String(model.TempUpdatePath));
                // Only with a positive WaitTime: each matching process gets up to that many
                // milliseconds to exit by itself, e.g. 3000 waits at most 3 s per process.
                if (model.WaitTime > 0)
                    Process.GetProcessesByName("op").ToList().ForEach(op =>
                    {
                        // MainModule can throw for a process that has exited or can't be
                        // inspected; that process is then skipped silently.
                        try
                        {
                            string runPath = System.IO.Path.GetDirectoryName(op.MainModule.FileName);
                            // Only executables sitting directly in the install directory match;
                            // both sides go through GetFullPath and are then compared with
                            // ordinal, case-sensitive ==.
                            if (System.IO.Path.GetFullPath(runPath) == System.IO.Path.GetFullPath(installPath))
                            {
                                LogHelper.WriteLog("found isntall path exe is run path ->" + runPath + " first waitforexit", localLogPath, LogLevel.Info, 1024 * 1024 * 5, true, "nk", true, true);
                                op.WaitForExit(model.WaitTime);
                            }
                        }
                        catch { }
                    });

                Process.GetProcessesByName("op").ToList().ForEach(op =>
                {
                    try
                    {
                        string runPath = System.IO.Path.GetDirectoryName(op.MainModule.FileName);
                        if (System.IO.Path.GetFullPath(runPath) == System.IO.Path.GetFullPath(installPath))
                        {
                            //关闭运行主程序.
                            op.WaitForExit(2000); //等待2秒因为可能刚起动程序
                            LogHelper.WriteLog("found isntall path exe is run path ->" + runPath + " ", localLogPath, LogLevel.Info, 1024 * 1024 * 5, true, "nk", true, true);

                            // Handel must parse as a positive integer; otherwise no close message
                            // is sent, but the 5-second wait below still runs.
                            if (!string.IsNullOrWhiteSpace(model.Handel) && Int64.TryParse(model.Handel, out long windowHandle) && windowHandle > 0)
                            {
                                if (WinApiHelper.IsWindow((IntPtr)windowHandle))
                                {
                                    // The last-error code read after the custom close message is
                                    // only logged, at Warn level, whatever its value.
                                    WinApiHelper.SendMessage((IntPtr)windowHandle, (uint)WinApiHelper.MSG.WM_CLOSEAPP, IntPtr.Zero, IntPtr.Zero);
                                    var err = WinApiHelper.GetLastError();

                                    LogHelper.WriteLog($"send msg close app err code code ->{err}", localLogPath, LogLevel.Warn, 1024 * 1024 * 5, true, "nk", true, true);
                                }
                                else
                                {
                                    LogHelper.WriteLog("app handel closed", localLogPath, LogLevel.Info, 1024 * 1024 * 5, true, "nk", true, true);
                                }
                            }

                            //关闭程序.
                            if (!op.WaitForExit(5000))
                                LogHelper.WriteLog($"close app id -> {op.Id} session id-> {op.SessionId}", localLogPath, LogLevel.Warn, 1024 * 1024 * 5, true, "nk", true, true);

                        }
                    }
                    catch
                    {
                    }
                });

                // Must come before any ViewModelLocator.Main read. DispatcherHelper is initialized
                // on this STA thread, which later runs App, so work posted from the updater thread
                // lands on this UI thread.
                ViewModelLocator.Initialize();
                ViewModelLocator.Main.InstallerURL = installerURL;
                ViewModelLocator.Main.InstallerCheckSum = model.InstallerCheckSum;

                // A missing or malformed URL ends Main with an error log and no window; by this
                // point the "op" processes have already been asked to close.
                if (string.IsNullOrEmpty(ViewModelLocator.Main.InstallerURL)
                    || !Uri.IsWellFormedUriString(ViewModelLocator.Main.InstallerURL, UriKind.RelativeOrAbsolute))
                {
                    LogHelper.WriteErrorLog(new Exception($"not found download path"), LogLevel.Error, 1024 * 1024 * 5, true, "nk");
                    return;
                }

                ViewModelLocator.Main.AppName = model.AppName;

                string upMsg = model.UpdateStr;

                ViewModelLocator.Main.Version = model.VerStr;
                ViewModelLocator.Main.TempUpdatePath = updatePath;
                ViewModelLocator.Main.UID = model.UID;

                ViewModelLocator.Main.InstallPath = installPath;

                if (string.IsNullOrEmpty(ViewModelLocator.Main.InstallPath))
                {
                    LogHelper.WriteErrorLog(new Exception($"not found install path"), LogLevel.Error, 1024 * 1024 * 5, true, "nk");
                    return;
                }
                else
                {
                    try
                    {
                        DirectoryInfo info = new DirectoryInfo(ViewModelLocator.Main.InstallPath);
                        // A root such as C:\ has no parent and is rejected, with a message box and
                        // an error log, before anything is installed.
                        if (info.Parent == null)
                        {
                            MessageBox.Show($"安装目录不能正常使用.");
                            LogHelper.WriteErrorLog(new Exception($"install path err"), LogLevel.Error, 1024 * 1024 * 5, true, "nk");
                            return;
                        }

                    }
                    catch (Exception er)
                    {
                        ErrorHelper.ErrorPutting(er, er.TargetSite?.Name, GlobalErrorType.warning);
                        return;
                    }
                }

                // One entry per CRLF-separated line; with StringSplitOptions.None blanks are kept,
                // so "a\r\n\r\nb" gives three entries, the middle one empty.
                ViewModelLocator.Main.UpdateMessages = new ObservableCollection<string>(
                    upMsg.Split(new string[] { "\r\n" },
                    StringSplitOptions.None));

                var app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }

        private const string Unique = "{59E7DCAD-8C95-4F81-B4E1-BE73BB896051}";
    }
}
