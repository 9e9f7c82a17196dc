/*
 * Backs an About window that opens links, switches the log level and a super mode through hidden
 * mouse gestures, clears saved settings, starts a local game scan, and builds or launches an
 * updater test. The update test reads the three UpdateTest properties, copies updater.exe into a
 * new temp folder, and then either returns the quoted JSON argument for the clipboard or starts
 * the copy with it. IsSuperMode mirrors the global AppHelper.IsSuperMode flag. It is copied at
 * construction and again after each debug gesture, so other changes to the global flag do not
 * appear until then.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using accelerlib;
using accelerlib.Extension;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using Serilog;
using Newtonsoft.Json;
using accelerlib.NetService.Enum;
using System.Diagnostics.Metrics;
using welrario.Model;
using welrario.OPWIN;

namespace welrario.MVVM
{
    public class AboutusViewModel : ObservableObject
    {
        /// <summary>
        /// Local copy of the global super mode flag that the view binds to; it is written only
        /// through IsSuperMode.
        /// </summary>
        private bool _IsSuperMode = false;
        public ICommand WinCloseCommand { get; set; }
        public ICommand AboutUrlClickCommand { get; set; }
        public ICommand OfficialWebsiteUrlClickCommand { get; set; }
        public ICommand DebugClickCommand { get; set; }
        public ICommand OpenSuperSettingCommand { get; set; }
        public ICommand InitSettingCommand { get; set; }
        public ICommand ScanLocalGameCommand { get; set; }
        private string _UpdateTestDownloadUrl;
        private string _UpdateTestContent;
        private bool _UpdateTestCloseApp;
        
        /// <summary>
        /// Sent to the updater as WaitTime only when UpdateTestCloseApp is set; otherwise WaitTime
        /// is 0.
        /// </summary>
        private int _UpdateTestWaitAppExitTime=5000;
        public int UpdateTestWaitAppExitTime
        {
            get { return _UpdateTestWaitAppExitTime; }
            set { SetProperty(ref _UpdateTestWaitAppExitTime, value); }
        }

        public string UpdateTestDownloadUrl
        {
            get { return _UpdateTestDownloadUrl; }
            set { SetProperty(ref _UpdateTestDownloadUrl, value); }
        }

        public string UpdateTestContent
        {
            get { return _UpdateTestContent; }
            set { SetProperty(ref _UpdateTestContent, value); }
        }

        public bool UpdateTestCloseApp
        {
            get { return _UpdateTestCloseApp; }
            set { SetProperty(ref _UpdateTestCloseApp, value); }
        }
        public ICommand TestUpdateCommand { get; set; }
        public ICommand CopyUpdateAgumentsCommand { get; set; }


        public AboutusViewModel()
        {
            WinCloseCommand = new RelayCommand(WinClose);
            AboutUrlClickCommand = new RelayCommand<RoutedEventArgs>(AboutUrlClick);
            OfficialWebsiteUrlClickCommand = new RelayCommand<RoutedEventArgs>(OfficialWebsiteUrlClick);
            DebugClickCommand = new RelayCommand<MouseButtonEventArgs>(DebugClick);
            OpenSuperSettingCommand = new RelayCommand(OpenSuperSetting);
            InitSettingCommand = new RelayCommand(InitSetting);

            IsSuperMode = AppHelper.IsSuperMode;
            ScanLocalGameCommand = new RelayCommand(ScanLocalGame);

            // Builds the updater argument without launching it, although UpdateTest still creates
            // the temp folder and copies updater.exe in this mode. The argument stays empty when
            // validation or the updater check fails, so nothing reaches the clipboard then.
            CopyUpdateAgumentsCommand = new RelayCommand(() =>
            {
                UpdateTest(false,out var str);
                if (!str.IsNullOrWhiteSpace())
                {
                    Clipboard.SetText(str);
                    MessageBox.Show("已复制到剪切板中");
                }
            });
            // Runs the full test, including the launch, and discards the argument string.
            TestUpdateCommand = new RelayCommand(() =>
            {
                UpdateTest(true, out _);
            });
        }


        /// <summary>
        /// arg is set to empty first, so every early return leaves it empty; it gets the full
        /// argument only after the copy has succeeded. Exceptions from creating the folder or
        /// copying the file are not caught here.
        /// </summary>
        private void UpdateTest(bool runUpdate, out string arg)
        {
            arg = "";
            if (UpdateTestDownloadUrl.IsNullOrWhiteSpace() || UpdateTestContent.IsNullOrWhiteSpace())
            {
                MessageBox.Show("更新调试参数空");
                return;
            }
            Log.Logger.Information("debug  app update");
            try
            {
                // Checked in the install folder, where the copy below takes it from.
                if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "updater.exe")))
                {
                    Log.Logger.Warning("not found updater.exe");
                    MessageBox.Show("未发现更新程序");
                    return;
                }
            }
            catch (Exception err)
            {
                Log.Logger.Error(err, MethodBase.GetCurrentMethod().Name);
                MessageBox.Show(err.Message);
                return;
            }
            // The entry assembly's folder is both the InstallPath sent to the updater and the
            // folder the updater is copied from.
            var dir = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetEntryAssembly().Location).LocalPath);

            var app_name = "opstart.exe";
            // The folder name joins two random file names with their extensions removed, so two
            // 8-character names give a 16-character folder under the user's temp path, and each
            // run gets its own folder.
            var temp_publicpath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
            // The URL, install path and temp path are sent as Base64 of their UTF-8 bytes. Spaces
            // are stripped from the update content, and UID is null when no user info is loaded.
            var updaterModel = new UpdaterModel()
            {
                AppName = app_name,
                InstallerURL = Convert.ToBase64String(Encoding.UTF8.GetBytes(UpdateTestDownloadUrl)),
                UID = ViewModelLocator.UserInfoVM.UserInfo?.Rid.ToString(),
                InstallPath = Convert.ToBase64String(Encoding.UTF8.GetBytes(dir)),
                UpdateStr = UpdateTestContent.Replace(" ", ""),
                VerStr = AppHelper.GetVersion(),
                TempUpdatePath = Convert.ToBase64String(Encoding.UTF8.GetBytes(temp_publicpath)),
                Handel = AppHelper.GetCurrentAppNativeWindowHandle().ToString(),
                WaitTime = UpdateTestCloseApp ? UpdateTestWaitAppExitTime:0,
            };
            // Escaping every double quote and wrapping the result in quotes makes the whole object
            // reach the updater as one command-line argument, so {"AppName":"opstart.exe",...}
            // becomes "{\"AppName\":\"opstart.exe\",...}".
            var json_str = SerializationHelper.GetSerialization(updaterModel).Replace("\"", "\\\"");

            var str_bulider = new StringBuilder();
            str_bulider.Append($"\"{json_str}\"");
            using var p = new Process();
            Directory.CreateDirectory(temp_publicpath);

            string source_file = Path.Combine(dir, "updater.exe");
            var HelperFile = Path.Combine(temp_publicpath, "updater.exe");
            // The updater runs from this temp copy, not from the install folder.
            File.Copy(source_file, HelperFile);

            bool is_update_run = false;
            arg = str_bulider.ToString();
            if (runUpdate)
            {
                try
                {
                    p.StartInfo.FileName = HelperFile;
                    // The child's PATH ends with the install folder, so files beside the original
                    // updater.exe can still be found from the temp copy.
                    p.StartInfo.EnvironmentVariables["PATH"] = Environment.GetEnvironmentVariable("PATH") + ";" + Path.GetDirectoryName(source_file) + "\\";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.Arguments = str_bulider.ToString();
                    p.StartInfo.Verb = "runas";
                    is_update_run = p.Start();



                    // The main app exits only after Start has returned. If Start throws, the catch
                    // deletes the temp folder and the app stays open.
                    if (UpdateTestCloseApp) {
                        Log.Logger.Information("update test close main app");
                        ViewModelLocator.MainVM.ExitApp();
                    }
                }
                catch (Exception err)
                {
                    Log.Logger.Error(err, MethodBase.GetCurrentMethod().Name);
                    DirectoryHelper.DeleteFolder(temp_publicpath);
                }
                if (is_update_run)
                {
                    Log.Logger.Information("start update");
                }
            }
        }

        private void ScanLocalGame()
        {
            ViewModelLocator.LocalGameVM.ScanLocalGameCommand.Execute(null);
            MessageBox.Show("搜索完成");
        }

        /// <summary>
        /// Deletes every subfolder of the config path but keeps files that sit directly in it, then
        /// clears OPNetGlobalSetting.MK and asks for a restart. Any exception is logged and falls
        /// through to the failure message.
        /// </summary>
        private void InitSetting()
        {
            try
            {

                var setting_path = AppHelper.GetConfigPath();

                if (Directory.Exists(setting_path))
                {
                    foreach (var item in Directory.GetDirectories(setting_path))
                    {
                        DirectoryHelper.DeleteFolder(item);
                    }
                }
                OPNetGlobalSetting.MK.Clear();
                MessageBox.Show("清理成功请重新打开客户端");
                return;
            }
            catch (Exception err)
            {
                Log.Logger.Error(err, "init_setting");
            }

            MessageBox.Show("清理失败请查看日志");
        }

        private void OpenSuperSetting()
        {
            WindowManagementHelper.WinShow<SuperModeSettingWindow>(
                  WindowsResources.SuperSettingWin,
                  WindowsResources.AboutusWin,
                  owner_options:null);
        }

        public bool IsSuperMode
        {
            get { return _IsSuperMode; }
            set { SetProperty(ref _IsSuperMode, value); }
        }

        /// <summary>
        /// A triple right-click switches logging between Debug and Information, and switching to
        /// Debug this way also clears super mode. A triple middle-click asks for the passphrase to
        /// turn super mode on with Debug logging; if super mode is already on, it turns it off and
        /// goes back to Information. The last line copies the global flag into the bound property.
        /// </summary>
        private void DebugClick(MouseButtonEventArgs e)
        {
            //third open log setting
            if (e.ClickCount == 3 && e.ChangedButton == MouseButton.Right)
            {
                if (EntryPoing.LogSwitch.MinimumLevel == Serilog.Events.LogEventLevel.Debug)
                {
                    EntryPoing.LogSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
                    MessageBox.Show("日志级别更改为info");
                }
                else
                {
                    EntryPoing.LogSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Debug;
                    AppHelper.IsSuperMode = false;
                    MessageBox.Show("日志级别更改为debug");
                }
            }
            //o open debuge mode
            if (e.ClickCount == 3 && e.ChangedButton == MouseButton.Middle)
            {
                if (!AppHelper.IsSuperMode)
                {
                    var msg = WindowManagementHelper.MessageBox<PasswordCheckWindow>(WindowsResources.DebugAppWin,
                        new DebugAppWinVM()
                        {
                            IsCancel = true
                        });
                    var ps = msg as DebugAppWinVM;
                    if (ps.Result == MessageBoxResult.Cancel)
                    {
                        // Returning here skips the final sync, which changes nothing because no
                        // state was touched.
                        return;
                    }
                    // Super mode turns on only when the entered text matches the fixed passphrase
                    // exactly.
                    if (ps.Message == "DEBUG_PASSPHRASE_PLACEHOLDER")
                    {
                        AppHelper.IsSuperMode = true;
                        EntryPoing.LogSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Debug;
                        MessageBox.Show("打开调试");
                    }
                    else
                    {
                        MessageBox.Show("口令错误！");
                    }
                }else
                {
                    EntryPoing.LogSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
                    AppHelper.IsSuperMode = false;
                    MessageBox.Show("关闭调试");
                }
            }
            IsSuperMode = AppHelper.IsSuperMode;
        }


        private void OfficialWebsiteUrlClick(RoutedEventArgs sender)
        {
            // The event source must be a Hyperlink with a NavigateUri. Its absolute URI is passed
            // to explorer.exe, which opens it with the default handler.
            var link = sender.Source as Hyperlink;
            Process.Start("explorer.exe", link.NavigateUri.AbsoluteUri);
        }

        private void AboutUrlClick(RoutedEventArgs sender)
        {
            var link = sender.Source as Hyperlink;
            Process.Start("explorer.exe", link.NavigateUri.AbsoluteUri);
        }

        private void WinClose()
        {
            WindowManagementHelper.WinClose(WindowsResources.AboutusWin, true);
        }


    }
}
