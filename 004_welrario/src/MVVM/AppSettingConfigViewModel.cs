/*
 * Lets the user edit application settings held in the shared OPNetGlobalSetting.MK store, and
 * keeps a Windows logon task that launches op.exe in step with the auto-start setting. LoadConfig
 * fills the properties from stored keys when the view model is built and again through
 * WinLoadedCommand. SaveSetting writes every property back, applies the rendering mode and adds or
 * removes the logon task, then closes the window. Changes to the auto-start and tray options are
 * reported as click events when their setters run, and once more as one combined setting-change
 * event on save. AutoStartupInit is public and registers the task the first time no stored
 * auto-start value exists.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32.TaskScheduler;
using welrario.Model;
using welrario.MVVM.Model.Enum;
using welrario.OPWIN;
using welrario.UI.CustomControl;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;

namespace welrario.MVVM
{
    public class AppSettingConfigViewModel : ObservableObject
    {
        /// <summary>
        /// 1 means start to the tray and 0 means do not, matching the stored "totray" key whose
        /// default is also 1.
        /// </summary>
        private int _Totray = 1;
        public int Totray { get { return _Totray; } set { SetProperty(ref _Totray, value); 
                BIControlType ct = BIControlType.SkstartTray_Off;
                // Any value other than 1 is reported as the tray-off click, and a report is posted
                // on every set, even when the value did not change.
                if(value == 1)
                {
                    ct = BIControlType.SkstartTray_On;
                }
                //上报：启动设置-启动到托盘开关
                var appsetbiinfo = new BIButtonExposeInfo(BIAppPage.AppSettingWin, BIShowWindowType.EmbedWindow, ct, BIControlFunType.ClickWindow);
                OPLogHelper.PostOpLog(new ClickButtonEvent(appsetbiinfo), ViewModelLocator.UserInfoVM?.UserInfo);
            } }
        public int _AccNodeMode;
        public int AccNodeMode { get { return _AccNodeMode; } set { SetProperty(ref _AccNodeMode, value); } }
        private bool _RemoteDns = true;
        public bool RemoteDns { get { return _RemoteDns; } set { SetProperty(ref _RemoteDns, value); } }

        private bool _NotHintSystemProxy;
        public bool NotHintSystemProxy { get { return _NotHintSystemProxy; } set { SetProperty(ref _NotHintSystemProxy, value); } }

        private bool _CloseGUI;
        /// <summary>
        /// 关闭GUI 
        /// </summary>
        public bool CloseGUI { get { return _CloseGUI; } set { SetProperty(ref _CloseGUI, value); } }

        private bool _AutoLogin = true;
        public bool AutoLogin { get { return _AutoLogin; } set { SetProperty(ref _AutoLogin, value); } }

        private bool _AutoStartup;
        /// <summary>
        /// Every assignment through this setter posts an on or off click report, so code that loads
        /// stored values writes the field directly instead.
        /// </summary>
        public bool AutoStartup { get { return _AutoStartup; }
            set {
                SetProperty(ref _AutoStartup, value);
                BIControlType ct = BIControlType.AppRebootStart_On;
                if (value == false)
                {
                    ct = BIControlType.AppRebootStart_Off;
                }
                //上报：启动设置-开机启动开关
                var appsetbiinfo = new BIButtonExposeInfo(BIAppPage.AppSettingWin, BIShowWindowType.EmbedWindow, ct, BIControlFunType.ClickWindow);
                OPLogHelper.PostOpLog(new ClickButtonEvent(appsetbiinfo), ViewModelLocator.UserInfoVM?.UserInfo);
            } }
        public ICommand WinCloseCommand { get; set; }
        public ICommand SaveSettingCommand { get; set; }

        public ICommand WinLoadedCommand { get; set; }

        public AppSettingConfigViewModel()
        {
            WinCloseCommand = new RelayCommand(WinClose);
            SaveSettingCommand = new RelayCommand(SaveSetting);        
            WinLoadedCommand = new RelayCommand(LoadConfig);
            // Reading the stored values here means the bound controls start with saved state
            // before the window has loaded.
            LoadConfig();
        }
        private void LoadConfig()
        {
            // Writing the backing fields skips the setters, so loading posts no click reports and
            // raises no change notification for these two values.
            _AutoStartup = OPNetGlobalSetting.MK.GetBooleanOrDefault("auto_startup", true);
            AutoLogin = OPNetGlobalSetting.MK.GetBooleanOrDefault("auto_login", true);
            RemoteDns = OPNetGlobalSetting.MK.GetBooleanOrDefault("remote_dns", true);
            _Totray = OPNetGlobalSetting.MK.GetInt32OrDefault("totray", 1);
            AccNodeMode = OPNetGlobalSetting.MK.GetInt32OrDefault("acc_node_mode", 0);
            CloseGUI = OPNetGlobalSetting.MK.GetBooleanOrDefault("close_gui", false);
            int noPromptState = OPNetGlobalSetting.MK.GetInt32OrDefault(MsgBoxMsgType.system_proxy.GetDescription(), 0);
            // Any positive stored count for the system-proxy prompt key counts as "do not hint
            // again".
            NotHintSystemProxy = noPromptState > 0;
        }
        private void WinClose()
        {
            WindowManagementHelper.WinClose(WindowsResources.AppSettingWin);
        }

        public void AutoStartupInit()
        {
            // 值不存在，引导设置开启自启动
            bool has_auto_startup = OPNetGlobalSetting.MK.TryGetBoolean("auto_startup", out _);
            // The task is added only when the key is absent; a stored false is left alone, so a
            // user's earlier opt-out survives.
            if(has_auto_startup == false)
            {
                AddStartingTask();
                OPNetGlobalSetting.MK.Set("auto_startup", true);
            }
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        [SupportedOSPlatform("windows")]
        private void SaveSetting()
        {
            var biconfigs = new List<BIAppSettingConfigType>();
            // The stored value is read before anything is written, so the comparison decides
            // whether auto-start really changed and whether to report it.
            bool isauto = OPNetGlobalSetting.MK.GetBooleanOrDefault("auto_startup", true);
            if (isauto != AutoStartup)
            {
                OPNetGlobalSetting.MK.Set("auto_startup", AutoStartup);
                if (AutoStartup)
                {
                    biconfigs.Add(BIAppSettingConfigType.SKBootService_On);
                }
                else
                {
                    biconfigs.Add(BIAppSettingConfigType.SKBootService_Off);
                }
            }


            int storedTotray = OPNetGlobalSetting.MK.GetInt32OrDefault("totray", 1);
            // Example: stored 1 and Totray now 0 writes 0 and records SkstartTray_Off; an
            // unchanged value records nothing.
            if (storedTotray != Totray)
            {
                OPNetGlobalSetting.MK.Set("totray", Totray);
                if (Totray == 0)
                {
                    biconfigs.Add(BIAppSettingConfigType.SkstartTray_Off);
                }
                else
                {
                    biconfigs.Add(BIAppSettingConfigType.SkstartTray_On);
                }
            }
            //更改设置05
            var appsetbiinfo = new BIButtonExposeInfo(BIAppPage.AppSettingWin, BIShowWindowType.EmbedWindow, BIControlType.SettingChange, BIControlFunType.ClickWindow, biconfigs.ToArray());
            // One event is posted on every save, carrying the collected changes, which may be an
            // empty array.
            OPLogHelper.PostOpLog(new ClickButtonEvent(appsetbiinfo), ViewModelLocator.UserInfoVM?.UserInfo);

            OPNetGlobalSetting.MK.TrySet("auto_login", AutoLogin);
            OPNetGlobalSetting.MK.TrySet("remote_dns", RemoteDns);
            
            OPNetGlobalSetting.MK.TrySet("close_gui", CloseGUI);
            OPNetGlobalSetting.MK.TrySet("acc_node_mode", AccNodeMode);
            int noPromptState = OPNetGlobalSetting.MK.GetInt32OrDefault(MsgBoxMsgType.system_proxy.GetDescription(), 0);
            // The prompt flag is only ever cleared here: unchecking resets a positive count to 0,
            // while checking the box writes nothing.
            if(noPromptState > 0 && NotHintSystemProxy == false)
            {
                OPNetGlobalSetting.MK.TrySet(MsgBoxMsgType.system_proxy.GetDescription(), 0);
            }
            // The rendering mode is set for the whole process; CloseGUI selects software-only
            // rendering and clearing it restores the default.
            if(CloseGUI)
            {
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }
            else
            {
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
            }
            using var ts = new TaskService();
            string taskname = GetStartingTaskName();
            // The logon task is added only when missing; turning auto-start off removes both the
            // current per-user task name and the fixed-prefix name from GetOldStartingTaskName.
            if (AutoStartup)
            {
                if (!ts.RootFolder.Tasks.Exists(GetStartingTaskName()))
                {
                    AddStartingTask();
                }
            }
            else {
                if (ts.RootFolder.Tasks.Exists(GetStartingTaskName()))
                {
                    ts.RootFolder.DeleteTask(taskname, false);
                }
                //兼容原有开机任务
                if (ts.RootFolder.Tasks.Exists(GetOldStartingTaskName()))
                {
                    ts.RootFolder.DeleteTask(GetOldStartingTaskName(), false);
                }

            }

            WinClose();  
        }

        [SupportedOSPlatform("windows")]
        private void AddStartingTask()
        {
            using var ts = new TaskService();
            // Create a new task definition and assign properties
            var td = ts.NewTask();
            td.RegistrationInfo.Description = AppHelper.GetProductName() + "开机启动";


            // The trigger fires at logon of the current Windows account and waits 3 seconds; any
            // exception from setting the delay is ignored and the trigger keeps its default delay.
            var logontrigger = new LogonTrigger();
            string usr = WindowsIdentity.GetCurrent().Name;
            if (!string.IsNullOrEmpty(usr))
            {
                logontrigger.UserId = usr;
            }
            try {
                logontrigger.Delay = new TimeSpan(0, 0, 3);
            } catch
            {

            }
            
            //提权启动
            td.Triggers.Add(logontrigger);
            // The task runs with the highest available privileges, so the launched program starts
            // elevated without a prompt at logon.
            td.Principal.RunLevel = TaskRunLevel.Highest;

            // Set the program path to op.exe
            string startopapp = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\op.exe";
            Log.Logger.Information("set start app path " + startopapp);

            //fix unicode path
            startopapp = new Uri(startopapp).LocalPath ?? "";

            // Add an action to the task
            try
            {
                // The working directory is the folder of the executing assembly, the same folder
                // op.exe is taken from; any failure to add the action or register the task is
                // swallowed, so auto-start can silently stay off.
                td.Actions.Add(startopapp, null, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                ts.RootFolder.RegisterTaskDefinition(GetStartingTaskName(), td);
            }
            catch { }
        }

        [SupportedOSPlatform("windows")]
        private string GetStartingTaskName()
        {
            string user = WindowsIdentity.GetCurrent().Name;
            user = "-" + user.Replace('\\', '_');
            return AppHelper.GetProductName() + "开机启动" + user;
        }

        //获取旧版本的自启动任务名
        [SupportedOSPlatform("windows")]
        private string GetOldStartingTaskName()
        {
            string user = WindowsIdentity.GetCurrent().Name;
            user = "-" + user.Replace('\\', '_');
            // Uses the same per-user suffix as GetStartingTaskName but a fixed prefix instead of
            // the product name.
            return "DradeVo速器" + "开机启动" + user;
        }
    }
}
