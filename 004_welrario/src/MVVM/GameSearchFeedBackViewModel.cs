/*
 * Collects a game name and an optional website from a feedback window and submits them as a
 * network feedback request. The submit command checks the name, runs the request on a thread-pool
 * thread, and then reads the returned result code. On success it shows a toast over the main
 * window and closes the feedback window. On failure it shows a toast and leaves the window open.
 * Both the toast and the closing go through DispatcherHelper.CheckBeginInvokeOnUI.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using accelerlib.Extension;
using welrario.Model;
using welrario.UI.CustomControl;
using welrario.UI.UIExtsion;
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace welrario.MVVM
{
    public class GameSearchFeedBackViewModel : ObservableObject
    {
        public string GameName
        {
            get { return _GameName; }
            set { SetProperty(ref _GameName, value); }
        }
        public string WebSite
        {
            get { return _WebSite; }
            set { SetProperty(ref _WebSite, value); }
        }

        public ICommand GameFeedBackSubCommand { get; set; }
        public ICommand WinCloseCommand { get; set; }
        private string _GameName = "";
        private string _WebSite = "";

        public GameSearchFeedBackViewModel()
        {
            GameFeedBackSubCommand = new RelayCommand(GameFeedBackSub);
            WinCloseCommand = new RelayCommand(CloseWin);
        }
        /// <summary>
        /// Closes the window registered under WindowsResources.GameSearch. The submit path calls it
        /// after a successful send, and the close command calls it too.
        /// </summary>
        private void CloseWin()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WindowManagementHelper.WinClose(WindowsResources.GameSearch, true);
            });
        }
        /// <summary>
        /// Only GameName is required. An empty or blank WebSite is still sent as it stands.
        /// </summary>
        private async void GameFeedBackSub()
        {
            if (GameName.IsNullOrWhiteSpace())
            {
                ShowMsg("提交游戏不能为空");
                return;
            }
            // Fire runs on the thread pool so the window stays responsive. The four trailing empty
            // strings fill the remaining constructor arguments.
            var result = await Task.Run(() =>
            {
                NetFeedback netFeedback = new NetFeedback(GameFeedBackType.游戏搜索, GameName, WebSite, "", "", "", "");
                netFeedback.Fire();
                return netFeedback;
            });
            // Only a Code of exactly 1 counts as success. A null result or any other code shows
            // the failure toast and keeps the window open, so the user can submit again.
            if (result?.OPRes.Code == 1)
            {
                ShowMsg("提交成功！");
                CloseWin();
            }
            else
            {
                ShowMsg("提交失败！");
            }
        }
        private void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Toast.Show(msg, parentWin: WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
            });
        }
    }
}
