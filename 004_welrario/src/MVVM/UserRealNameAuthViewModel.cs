/*
 * Backs the real-name verification window. The view binds the name and ID number, and commands
 * post analytics for the window load, the first keystroke in each box and the submit button.
 * Submitting checks that both values are non-blank and sends the verification request on a worker
 * thread. In the continuation, success refreshes user info, shows a message on the main window and
 * closes this window; otherwise the server or transport error is shown on this window through
 * UI-thread dispatches.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.OpLog.Model;
using accelerlib.OpLog;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using System.Threading.Tasks;
using System.Windows.Input;
using Serilog;
using System.Runtime.Versioning;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class UserRealNameAuthViewModel : ObservableObject
    {
        /// <summary>
        /// 真实姓名
        /// </summary>
        public string RealName { set => SetProperty(ref _RealName, value); get => _RealName; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string IDCode { set => SetProperty(ref _IDCode, value); get => _IDCode; }

        /// <summary>
        /// 真实姓名，身份证号的临时赋值变量
        /// </summary>
        string _RealName = "";
        /// <summary>
        /// Both start as empty strings, so a submit before any input fails the blank check instead
        /// of passing null.
        /// </summary>
        string _IDCode = "";

        /// <summary>
        /// Each input command posts its event only while its flag is true and then clears the flag,
        /// so each box is reported once per view-model instance.
        /// </summary>
        bool _firstinputname = true;//第一次输入姓名埋点
        bool _firstinputcode = true;//第一次输入编码埋点

        public UserRealNameAuthViewModel()
        {
            RealNameSubAuthCommand = new RelayCommand(RealNameSubAuth);
            WinCloseCommand = new RelayCommand(CloseRealNameAtuhWin);
            WinLoadedCommand = new RelayCommand(Winloaded);
            NameInputCommand = new RelayCommand(() =>
            {
                if (_firstinputname)//第一次输入名字
                {
                    OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.Setting, BIShowWindowType.Window, BIControlType.Input, BIControlFunType.RealNameAuth_AuthName)), ViewModelLocator.UserInfoVM?.UserInfo);
                }
                _firstinputname = false;
            });
            NumberInputCommand = new RelayCommand(() =>
            {
                if (_firstinputcode)//第一次输入身份证
                {
                    OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.Setting, BIShowWindowType.Window, BIControlType.InputNumber, BIControlFunType.RealNameAuth_AuthNumber)), ViewModelLocator.UserInfoVM?.UserInfo);
                }
                _firstinputcode = false;
            });
        }

        #region Command
        public ICommand RealNameSubAuthCommand { set; get; }
        public ICommand WinCloseCommand { set; get; }

        public ICommand NameInputCommand { set; get; }

        public ICommand NumberInputCommand { set; get; }

        public ICommand WinLoadedCommand { set; get; }
        #endregion


        //页面加载结束
        private void Winloaded()
        {
            OPLogHelper.PostOpLog(new DialogShowEvent(new BIDialogExposeInfo(BIAppPage.Setting, BIShowWindowType.Window, BIDialogType.RealNameAuth)), ViewModelLocator.UserInfoVM?.UserInfo);
        }


        // 关闭实名认证
        private void CloseRealNameAtuhWin()
        {
            // Dispatched to the UI thread because the success path calls this from the request
            // continuation.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WindowManagementHelper.WinClose(WindowsResources.RealNameAuth, true);
            });
        }


        /// <summary>
        /// 显示消息在实名页面
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                UI.CustomControl.Toast.Show(msg, WindowManagementHelper.GetWin<OPWIN.RealNameAuthWindow>(WindowsResources.RealNameAuth));
            });
        }


        // 用户实名认证
        private void RealNameSubAuth()
        {
            OPLogHelper.PostOpLog(new ClickButtonEvent(new BIButtonExposeInfo(BIAppPage.Setting, BIShowWindowType.Window, BIControlType.Button, BIControlFunType.RealNameAuth_AuthOk)), ViewModelLocator.UserInfoVM?.UserInfo);
            var rName = _RealName;
            var idCode = _IDCode;

            if (string.IsNullOrWhiteSpace(rName) || string.IsNullOrWhiteSpace(idCode))
            {
                ShowMsg("姓名或身份证号不能为空");
                return;
            }

            // The task is not awaited, so the command returns at once and the continuation handles
            // the reply off the UI thread. That is why ShowMsg and the close method dispatch.
            Task.Factory.StartNew(() =>
            {
                var net = new NetRealname(_RealName, _IDCode);
                net.Fire();
                return net;
            }).ContinueWith((rest) =>
            {
                var res = rest.Result;
                if (res != null && res.CurrentRespose?.IsSuccessful == true)
                {
                    // Code 1 means success. Code 4 is only logged and then falls through, like any
                    // other non-1 code, to show the server's message on this window.
                    if (res.OPRes?.Code == 1)
                    {
                        ViewModelLocator.UserInfoVM.CheckUserInfoAsync(false, false, false);
                        ViewModelLocator.MainVM.ShowMsg("认证成功！");
                        CloseRealNameAtuhWin();
                        return;
                    }
                    if (res.OPRes?.Code == 4)
                    {
                        Log.Information("realname auth rejected, code 4");
                    }
                    ShowMsg(res?.OPRes.Msg);
                    return;
                }

                string msg = "";
                // Uses the same priority as the login page: a non-OK HTTP status first, then a
                // network exception status, then the raw error message.
                if (res.CurrentRespose.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    if (res.CurrentRespose.StatusCode == 0)
                        msg = "http err " + res.CurrentRespose.ErrorMessage;
                    else
                        msg = $"http err code:{(int)res.CurrentRespose.StatusCode} {res.CurrentRespose.StatusCode}";
                }
                else if (res.WebExceptionStatusCode != System.Net.WebExceptionStatus.Success)
                {
                    msg = $"network err code:{(int)res.WebExceptionStatusCode} {res.WebExceptionStatusCode}";
                }
                else
                    msg = res.CurrentRespose.ErrorMessage;
                ShowMsg(msg);
                Log.Logger.Error(msg);
            });
        }
    }
}
