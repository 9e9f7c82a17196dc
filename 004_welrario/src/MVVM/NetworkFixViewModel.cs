/*
 * Backs the network tools window with commands that turn off the per-user system proxy, open the
 * hosts folder, restore the hosts file after a confirmation, reset the network stack, and close
 * the window. Outcomes are reported through ShowMsg, which shows a toast on the UI thread anchored
 * to that window. Most failures are logged through Serilog with the method name. The stack reset
 * runs its processes on a background task and is refused while acceleration is running.
 */
using accelerlib;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.UI.CustomControl;
using System;
using System.Diagnostics;
using welrario.Model;
using welrario.OPWIN;
using System.Runtime.Versioning;
using HtmlAgilityPack;
using Serilog;
using System.Reflection;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class NetworkFixViewModel : ObservableObject
    {
        public NetworkFixViewModel()
        {
            WinCloseCommand = new RelayCommand(WinClose);
            FixNetworkCommand = new RelayCommand(FixNetwork);
            FixHostCommand = new RelayCommand(FixHost);
            OpenHostDirCommand = new RelayCommand(OpenHostDir);
            FixSystemProxyCommand = new RelayCommand(FixSystemProxy);
        }
        /// <summary>
        /// WinINet option codes passed to InternetSetOption. Settings-changed followed by refresh
        /// makes running WinINet clients reread the proxy values just written to the registry.
        /// </summary>
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        public const int INTERNET_OPTION_REFRESH = 37;

        bool settingsReturn, refreshReturn;

        [DllImport("wininet.dll")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);


        public ICommand FixNetworkCommand { get; set; }
        public ICommand FixHostCommand { get; set; }
        public ICommand OpenHostDirCommand { get; set; }
        public ICommand FixSystemProxyCommand { get; set; }
        public ICommand WinCloseCommand { get; set; }

        /// <summary>
        /// Under the current user's Internet Settings key, this writes 0 to ProxyEnable and empties
        /// ProxyServer and AutoConfigURL. If the key cannot be opened, OpenSubKey returns null, and
        /// the resulting exception leads to the failure toast.
        /// </summary>
        private void FixSystemProxy()
        {
            try
            {
                using RegistryKey registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                registry.SetValue("ProxyEnable", 0);
                registry.SetValue("ProxyServer", "");
                registry.SetValue("AutoConfigURL", "");

                // Signals the change first and then the refresh, with no handle or buffer, so the
                // options apply process-wide.
                settingsReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                refreshReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
                ShowMsg("修复成功");
            }
            catch (Exception ex)
            {
                ShowMsg("修复失败");
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void OpenHostDir()
        {
            try
            {
                // Opens Explorer at the folder containing the hosts file. A failure here is only
                // logged and no toast is shown.
                Process.Start(new ProcessStartInfo("Explorer.exe")
                {
                    Arguments = "c:\\Windows\\System32\\drivers\\etc",
                    CreateNoWindow = true
                });
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void FixHost()
        {
            try
            {
                // Blocks on a confirm dialog with its cancel button enabled. Because Result
                // defaults to Cancel, closing the dialog any way other than OK aborts before the
                // hosts file is touched.
                var result = (WindowManagementHelper.MessageBox<MessageWindow>(WindowsResources.MsgWin, new MsgWinViewModel() { IsCancel = true, Message = "系统Host恢复为初始状态,您自定义的host配置将被清除请谨慎使用。" }) as MsgWinViewModel);
                if (result.Result == MessageBoxResult.Cancel) return;
                // The shared hosts editor restores its default content and then writes it with
                // Save. An exception from either step shows the failure toast.
                var host = accelerlib.HostFileEditor.HostsFile.Instance;
                host.RestoreDefault();
                host.Save();
                ShowMsg("重置host成功");
            }
            catch (Exception ex)
            {
                ShowMsg("重置host失败,请将日志发送管理员。");
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void FixNetwork()
        {
            // Refuses to run while game acceleration is RUNNING and tells the user to stop
            // acceleration first.
            if (ViewModelLocator.AccServiceVM.GameAccStatus == welrario.Model.Enum.AccStatus.RUNNING)
            {
                ShowMsg("请停止加速后重试");
                return;
            }
            // Runs on a background task so that waiting for each process does not block the UI.
            // ShowMsg marshals the result back to the UI thread.
            Task.Factory.StartNew(() =>
            {
                using Process ipv4Reset = new Process();
                ipv4Reset.StartInfo.FileName = "netsh";
                ipv4Reset.StartInfo.Arguments = "interface ipv4 reset";
                ipv4Reset.StartInfo.Verb = "runas";
                ipv4Reset.StartInfo.UseShellExecute = false;
                ipv4Reset.StartInfo.CreateNoWindow = true;

                using Process ipv6Reset = new Process();
                ipv6Reset.StartInfo.FileName = "netsh";
                ipv6Reset.StartInfo.Arguments = "interface ipv6 reset";
                ipv6Reset.StartInfo.Verb = "runas";
                ipv6Reset.StartInfo.UseShellExecute = false;
                ipv6Reset.StartInfo.CreateNoWindow = true;


                using Process winsockReset = new Process();
                winsockReset.StartInfo.FileName = "netsh";
                winsockReset.StartInfo.Arguments = "winsock reset";
                winsockReset.StartInfo.Verb = "runas";
                winsockReset.StartInfo.UseShellExecute = false;
                winsockReset.StartInfo.CreateNoWindow = true;

                using Process flushDns = new Process();
                flushDns.StartInfo.FileName = "ipconfig";
                flushDns.StartInfo.Arguments = "/flushdns";
                flushDns.StartInfo.Verb = "runas";
                flushDns.StartInfo.UseShellExecute = false;
                flushDns.StartInfo.CreateNoWindow = true;

                using Process stopNetfilter = new Process();
                stopNetfilter.StartInfo.FileName = "cmd.exe";
                stopNetfilter.StartInfo.Arguments = "/c sc stop netfilter2";
                stopNetfilter.StartInfo.Verb = "runas";
                stopNetfilter.StartInfo.UseShellExecute = false;
                stopNetfilter.StartInfo.CreateNoWindow = true;
                // Both codes start at -1, so a process that never started or whose step was
                // skipped by an exception counts as a failure.
                int winsockExitCode = -1;
                int flushDnsExitCode = -1;
                // The steps run one after another in this order: winsock, DNS flush, IPv4, IPv6,
                // then stopping the service named in the sc command. An exception skips the
                // remaining steps, but the finally block still reports a result.
                try
                {
                    winsockReset.Start();
                    winsockReset.WaitForExit();
                    winsockExitCode = winsockReset.ExitCode;

                    flushDns.Start();
                    flushDns.WaitForExit();
                    flushDnsExitCode = flushDns.ExitCode;

                    ipv4Reset.Start();
                    ipv4Reset.WaitForExit();

                    ipv6Reset.Start();
                    ipv6Reset.WaitForExit();

                    stopNetfilter.Start();
                    stopNetfilter.WaitForExit();
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
                }
                finally
                {
                    string msg;
                    // Success depends only on the winsock and DNS flush exit codes. For example,
                    // winsock 0 with flush 1 reports failure, while the IPv4, IPv6 and service
                    // steps never affect the message.
                    if (winsockExitCode == 0 && flushDnsExitCode == 0)
                    {
                        msg = "重置成功,请重新启动电脑。";
                    }
                    else
                    {
                        msg = "重置失败";
                    }
                    ShowMsg(msg);
                }
            });
        }

        /// <summary>
        /// Queues the close on the UI thread, so the command works from any thread.
        /// </summary>
        private void WinClose()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WindowManagementHelper.WinClose(WindowsResources.NetworkFixWin);
            });
        }

        /// <summary>
        /// Toast.Show is queued on the UI thread, so calls from the background reset task are safe
        /// to make.
        /// </summary>
        private void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Toast.Show(msg, WindowManagementHelper.GetWin<welrario.OPWIN.NetworkfixToolsWindow>(WindowsResources.NetworkFixWin), 1500);
            });
        }
    }
}
