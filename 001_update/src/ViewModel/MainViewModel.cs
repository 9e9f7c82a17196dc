/*
 * Holds the updater's bindable state and runs the update. Updater, on a worker thread, downloads
 * the installer into the updater's base directory and checks its MD5 against InstallerCheckSum. It
 * then runs the installer with no window into InstallPath while a timer fakes progress, starts
 * AppName from there and calls CloseUpdate. The worker and UI threads meet through the shared
 * WaitWrapper: the download callback and each error MessageBox Set its AutoResetEvent, and the
 * worker waits on it. Progress and tip text reach the UI through UpdateProgress.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using update.Tools;
using updater.Tools;

namespace update.ViewModel
{
    /// <summary>
    /// Passed as the download's user state so the completion handler can flag failure in IsExit and
    /// then release the thread blocked on Waiter.
    /// </summary>
    public class WaitWrapper
    {
        public AutoResetEvent Waiter;
        public bool IsExit;
    }

    public class MainViewModel : ViewModelBase
    {
        private string _InstallerURL;
        public string InstallerURL
        {
            get => _InstallerURL;
            set => Set(() => InstallerURL, ref _InstallerURL, value);
        }

        private string _InstallerCheckSum;
        public string InstallerCheckSum
        {
            get => _InstallerCheckSum;
            set => Set(() => InstallerCheckSum, ref _InstallerCheckSum, value);
        }

        private string _InstallPath;
        public string InstallPath
        {
            get => _InstallPath;
            set => Set(() => InstallPath, ref _InstallPath, value);
        }

        private string _AppName;
        public string AppName
        {
            get => _AppName;
            set => Set(() => AppName, ref _AppName, value);
        }

        private string _ExeLockName;
        public string ExeLockName
        {
            get => _ExeLockName;
            set => Set(() => ExeLockName, ref _ExeLockName, value);
        }

        private ObservableCollection<string> _UpdateMessages = new ObservableCollection<string>();
        public ObservableCollection<string> UpdateMessages
        {
            get => _UpdateMessages;
            set => Set(() => UpdateMessages, ref _UpdateMessages, value);
        }

        private int _ProgressValue;
        public int ProgressValue
        {
            get => _ProgressValue;
            set => Set(() => ProgressValue, ref _ProgressValue, value);
        }

        private string _UpdaterTip;
        public string UpdaterTip
        {
            get => _UpdaterTip;
            set => Set(() => UpdaterTip, ref _UpdaterTip, value);
        }

        private string _Title;
        public string Title
        {
            get => _Title;
            set => Set(() => Title, ref _Title, value);
        }
        /// <summary>
        /// Full path of the downloaded installer: the updater's base directory plus the URL's last
        /// path segment.
        /// </summary>
        private string StorePath;
        public string UID { get; set; }
        public string Version { get; set; }
        public string TempUpdatePath { get; set; }

        private bool UpdateStatus = true;
        private WaitWrapper Waiter = new WaitWrapper();

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
            Title = info.ProductName;
        }

        private System.Timers.Timer InstallTimer;
        private string installTempPath;
        private bool copystatus = false;
        /// <summary>
        /// Must not run on the UI thread: it blocks on WaitOne while MessageInfo and UpdateProgress
        /// post their work to that thread.
        /// </summary>
        public void Updater()
        {
            UpdateProgress(0, "下载更新包");

            string path = AppContext.BaseDirectory;
            Uri _uri = new Uri(InstallerURL);

            // For a URL path /files/setup.exe, Segments is "/", "files/", "setup.exe" and the file
            // is setup.exe; a URL with no path has only "/" and falls back to installer.exe.
            var segments = _uri.Segments;
            string fileName;
            int count = segments.Length;
            if (count > 1)
            {
                fileName = segments[count - 1];
            }
            else
            {
                fileName = "installer.exe";
            }

            StorePath = Path.Combine(path, fileName);

            Waiter.Waiter = new AutoResetEvent(false);

            WebClient wc = new WebClient();
            wc.DownloadFileCompleted += WebClientDownloadCompleted;
            wc.DownloadProgressChanged += WebClientDownloadProgressChanged;
            // Waiter travels as user state into WebClientDownloadCompleted, which Sets it; until
            // then the WaitOne below blocks.
            wc.DownloadFileAsync(new Uri(InstallerURL), StorePath, Waiter);
            Waiter.Waiter.WaitOne();
            // On failure the message box Sets the event when it is dismissed, so the second
            // WaitOne holds the worker until the user has seen the error.
            if (Waiter.IsExit)
            {
                MessageInfo($"下载出错请重新尝试.", Waiter);
                ErrorHelper.ErrorPutting(new Exception("dowload_error"), "dowload_install", GlobalErrorType.error);
                UpdateStatus = false;
                Waiter.Waiter.WaitOne();
                CloseUpdate();
                return;
            }

            UpdateProgress(50, "校验MD5中...");
            Thread.Sleep(3000);
            string md5;
            using (var stream = File.OpenRead(StorePath))
                md5 = Convert.ToHexString(MD5.HashData(stream));
            // Convert.ToHexString yields uppercase hex and the comparison ignores case, so a
            // lowercase checksum in the model still matches.
            if (!string.Equals(md5, InstallerCheckSum, StringComparison.OrdinalIgnoreCase))
            {
                MessageInfo($"安装包校验失败请重新尝试.", Waiter);
                ErrorHelper.ErrorPutting(new Exception("md5_error " + md5), "check_install", GlobalErrorType.error);
                UpdateStatus = false;
                Waiter.Waiter.WaitOne();
                CloseUpdate();
                return;
            }

            UpdateProgress(55, "安装中...");

            // Fake progress during install: every 100 ms the handler adds 1 to ProgressValue and
            // stops itself at 95, so from 55 it takes 40 ticks, about 4 s.
            InstallTimer = new System.Timers.Timer(100);
            InstallTimer.Elapsed += new System.Timers.ElapsedEventHandler(updateTimer);
            InstallTimer.AutoReset = true;
            InstallTimer.Enabled = true;
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = StorePath;
            process.StartInfo.Arguments = "/update /S /D=" + InstallPath;
            process.Start();
            process.WaitForExit();
            // The exit code is logged in hex, e.g. -1 as FFFFFFFF; after the user dismisses the
            // message, RollBack(true) runs and closes the updater.
            if (process.ExitCode != 0)
            {
                ErrorHelper.ErrorPutting(new Exception("exit code ->" + process.ExitCode.ToString("X")), "install complete", GlobalErrorType.error);
                InstallTimer.Stop();
                MessageInfo($"安装失败请重新尝试.", Waiter);
                Waiter.Waiter.WaitOne();
                RollBack(true);
                return;
            }

            // Waits until the timer has stopped itself at 95; e.g. if the installer finishes at
            // 70, this adds about 2.5 s.
            while (InstallTimer.Enabled)
            {
                Thread.Sleep(100);
            }
            try
            {
                DirectoryHelper.ProcessDelete(installTempPath);
            }
            catch (Exception er)
            {
                ErrorHelper.ErrorPutting(er, "delete_installTempPath", GlobalErrorType.error);
            }
            UpdateProgress(100, "完成.");

            Thread.Sleep(200);

            try
            {
                Process appProcess = new Process()
                {
                    StartInfo = {
                        FileName = Path.Combine(InstallPath, AppName),
                        UseShellExecute = false,
                        WorkingDirectory = InstallPath
                    }
                };
                appProcess.Start();
            }
            catch (Exception err)
            {
                ErrorHelper.ErrorPutting(err, "start acceler", GlobalErrorType.error);
            }

            CloseUpdate();
        }

        /// <summary>
        /// Runs on a thread-pool thread: ++ProgressValue sets the property there, then
        /// UpdateProgress posts the same value to the UI thread.
        /// </summary>
        private void updateTimer(object sender, EventArgs e)
        {
            this.UpdateProgress(++ProgressValue);
            if (ProgressValue >= 95)
            {
                InstallTimer.Stop();
            }
        }

        /// <summary>
        /// Maps the download percent into the first half of the bar with integer math, e.g. 37%
        /// gives 37 * 50 / 100 = 18.
        /// </summary>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.UpdateProgress(e.ProgressPercentage * 50 / 100);
        }

        /// <summary>
        /// Waiter.Waiter is null until Updater has created it, so this and UpdateWaiterSet must not
        /// be called earlier.
        /// </summary>
        public void UpdateWaiter()
        {
            Waiter.Waiter.WaitOne();
        }

        public void UpdateWaiterSet()
        {
            Waiter.Waiter.Set();
        }

        #region RollBack
        /// <summary>
        /// Resets the bar to 10, copies installTempPath back only when copystatus is set, deletes
        /// that folder if present, and closes when close is true.
        /// </summary>
        public void RollBack(bool close = false)
        {
            UpdateProgress(10, "安装失败执行回滚操作.");
            if (copystatus)
                DirectoryHelper.ProcessXcopy(installTempPath, InstallPath);
            if (System.IO.Directory.Exists(installTempPath))
            {
                DirectoryHelper.ProcessDelete(installTempPath);
            }
            if (close)
            {
                UpdateStatus = false;
                CloseUpdate();
            }
        }
        #endregion

        #region WebClientDownloadCompleted
        /// <summary>
        /// The finally Sets the event even when error reporting throws, so the first WaitOne in
        /// Updater is released.
        /// </summary>
        private void WebClientDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WaitWrapper subWaiter = e.UserState as WaitWrapper;
            try
            {
                if (e.Cancelled || e.Error != null)
                {
                    ErrorHelper.ErrorPutting(e.Error, "download_error", GlobalErrorType.error);
                    subWaiter.IsExit = true;
                }
            }
            finally
            {
                subWaiter.Waiter.Set();
            }
        }
        #endregion
        /// <summary>
        /// Deletes the temp update folder, schedules deletion of the updater's own executable, and
        /// posts the close of the "updater" window to the UI thread; any error is only reported.
        /// </summary>
        public void CloseUpdate(bool closewin = true)
        {
            try
            {
                if (System.IO.Directory.Exists(ViewModelLocator.Main.TempUpdatePath))
                {
                    DirectoryHelper.ProcessDelete(ViewModelLocator.Main.TempUpdatePath);
                }
                // Deleted by a separate cmd after a 2-second timeout, because Windows does not let
                // a running executable be deleted.
                DelayDeleteFile(Process.GetCurrentProcess().MainModule.FileName, 2);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (closewin)
                    {
                        accelerlib.WindowManagementHelper.WinClose("updater");
                    }
                });
            }
            catch (Exception er)
            {
                ErrorHelper.ErrorPutting(er, "download_error", GlobalErrorType.error);
            }

        }

        /// <summary>
        /// For delaySecond 2 the command is /c timeout /t 2 &amp;&amp; DEL /f "name", run in the
        /// file's folder so the bare name resolves there.
        /// </summary>
        private static void DelayDeleteFile(string fileName, int delaySecond = 2)
        {
            fileName = Path.GetFullPath(fileName);
            string directory = Path.GetDirectoryName(fileName);
            string name = Path.GetFileName(fileName);
            string arguments = string.Format("/c timeout /t {0} && DEL /f \"{1}\" ", delaySecond, name);
            Process.Start(new ProcessStartInfo()
            {
                Verb = "runas",
                FileName = "cmd",
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = arguments,
                WorkingDirectory = directory
            });
        }

        /// <summary>
        /// CheckBeginInvokeOnUI runs the update directly on the UI thread and otherwise queues it
        /// there; a blank tip keeps the previous one.
        /// </summary>
        public void UpdateProgress(int value, string updatestr = "")
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.ProgressValue = value;
                if (!string.IsNullOrWhiteSpace(updatestr))
                    this.UpdaterTip = updatestr;
            });
        }

        /// <summary>
        /// Shows a modal box owned by the main window on the UI thread and Sets the event only
        /// after it is dismissed, releasing the worker's WaitOne.
        /// </summary>
        private void MessageInfo(string message, WaitWrapper Waiter)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                MessageBox.Show(Application.Current.MainWindow, message);
                Waiter.Waiter.Set();

            });
        }
    }
}
