/*
 * Handles the phone-number registration page: it validates phone, password, SMS code and
 * agreement, sends an SMS code with a 59-second resend countdown, and submits the registration on
 * a background task. Commands bound from the view lead into private handlers. Network calls run
 * off the UI thread through Task.Factory.StartNew, and their continuations send UI work back
 * through DispatcherHelper.CheckBeginInvokeOnUI. On success the returned user is stored, saved
 * credentials are updated, a login event is logged and the login/register window is closed.
 * Failures are shown as toasts and logged, and page changes go through the shared LoginRegisterVM.
 */
using welrario.OPWIN;
using accelerlib;
using accelerlib.Extension;
using accelerlib.NetService;
using Newtonsoft.Json;
using welrario.Model;
using welrario.Model.Enum;
using RestSharp;
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using welrario.UI.CustomControl;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static accelerlib.RegexHelper;

namespace welrario.MVVM {
    using accelerlib.OpLog;
    using accelerlib.OpLog.Model;

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class UserRegisterViewModel : ObservableObject {
        /// <summary>
        /// Wires each command to its handler; the page-loaded command only posts a page-view event,
        /// passing a null user when UserInfoVM is not yet set.
        /// </summary>
        public UserRegisterViewModel() {
            GoLoginPageCommand = new RelayCommand(GoLoginPage);
            GoWeChatCommand = new RelayCommand( GoWeChatPage);
            JumpAgreementCommand =new RelayCommand( JumpAgreement);
            SubCodeCommand =new RelayCommand( SubCode);
            SubRegisterCommand =new RelayCommand( SubRegister);
            KeyDownRegisterCommand = new RelayCommand<KeyEventArgs>(KeyDownLogin);
            PageLoadedCommand = new RelayCommand(()=> {
                OPLogHelper.PostOpLog(new PageViewEvent(new BIExposeInfo() { current_page= BIAppPage.页面_手机号登录 }), ViewModelLocator.UserInfoVM?.UserInfo);
            });
            // Initial text of the SMS button; SubCode later replaces it with the countdown text
            // and then the resend label.
            SMSBtnStr = "发送验证码";
        }

        private string _UserID;
        public string UserID {
            get => _UserID;
            set => SetProperty(ref _UserID,value);
        }
        private string _Password;
        public string Password {
            get => _Password;
            set=> SetProperty(ref _Password, value);
        }
        private string _SMSCode;
        public string SMSCode {
            get => _SMSCode;
            set => SetProperty(ref _SMSCode, value);

        }

        private string _SMSBtnStr;
        public string SMSBtnStr {
            get => _SMSBtnStr;
            set => SetProperty(ref _SMSBtnStr, value);

        }

        /// <summary>
        /// The agreement checkbox starts checked, so the last step of AccountCheck passes unless
        /// the user unchecks it.
        /// </summary>
        private bool _IsAgreement = true;
        public bool IsAgreement {
            get => _IsAgreement;
            set => SetProperty(ref _IsAgreement, value);

        }
        /// <summary>
        /// True while a registration request is in flight: it is set before the task starts and
        /// cleared on the UI thread when the continuation runs, whatever the outcome.
        /// </summary>
        private bool _IsRegister;
        public bool IsRegister {
            get => _IsRegister;
            set => SetProperty(ref _IsRegister, value);

        }
        public ICommand GoLoginPageCommand { get; set; }
        public ICommand GoWeChatCommand { get; set; }

        public ICommand JumpAgreementCommand { get; set; }
        public ICommand SubCodeCommand { get; set; }
        public ICommand SubRegisterCommand { get; set; }
        public ICommand KeyDownRegisterCommand { get; set; }
        public ICommand PageLoadedCommand { get; set; }

        #region relayCommand

        /// <summary>
        /// Enter in the bound input runs the same path as the register button, so the same
        /// validation applies.
        /// </summary>
        private void KeyDownLogin(KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                SubRegister();
            }
        }

        private void GoLoginPage() {
            ViewModelLocator.LoginRegisterVM.JumpPage(UserInfoPageEnum.Login);
        }

        /// <summary>
        /// Validates first and shows the first failure as a 1.5-second toast on the login/register
        /// window without touching the network.
        /// </summary>
        private void SubRegister() {
            if (!AccountCheck(out string errStr)) {
                Toast.Show(errStr, WindowManagementHelper.GetWin<LoginRegisterWindow>(WindowsResources.LoginRegister), 1500);
                return;
            }

            IsRegister = true;
            // The blocking Fire call runs on a pool thread, and the continuation also runs off the
            // UI thread, so every UI change below is posted through CheckBeginInvokeOnUI.
            Task.Factory.StartNew(() => {
                // Reads the backing fields when the task runs, so the values sent are the ones
                // current at that moment.
                NetUserRegister registerRes = new NetUserRegister(_UserID, _SMSCode, _Password);
                registerRes.Fire();
                return registerRes;
            }).ContinueWith((Task<NetUserRegister> rest) => {
                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    IsRegister = false;
                });
                var op = rest.Result;
                // A response code of 1 is the success case; any other code in a successful HTTP
                // response goes to the else branch, which toasts the server message and logs a
                // failed registration event.
                if (op.CurrentRespose?.IsSuccessful ?? false) {
                    if (op.OPRes?.Code == 1) {
                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            // Saves the entered phone and password with the rid of the returned
                            // user, then sets the user info and starts a refresh, before the
                            // success event is logged and the window closes.
                            ViewModelLocator.LoginRegisterVM.SaveUserIDPW(UserID, Password, op.UserInfo.Rid);
                            ViewModelLocator.UserInfoVM.SetUserInfo(op.UserInfo,true);
                            ViewModelLocator.UserInfoVM.CheckUserInfoAsync(false);

                            OPLogHelper.PostOpLog(new LoginOurPlayEvent(true, "手机号注册", "", true), ViewModelLocator.UserInfoVM.UserInfo);

                            WindowManagementHelper.WinClose(WindowsResources.LoginRegister, true);
                        });
                    }
                    else {
                        // For REGED, the entered phone and password go to the login page with rid
                        // 0 and that page opens. The server message toast below is still shown.
                        if (op.OPRes?.Code == (int)accelerlib.NetService.Enum.OPCodeType.REGED) {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                //是普通登录后返回改 换回账号 密码 到登录页
                                ViewModelLocator.LoginRegisterVM.SaveUserIDPW(UserID, Password, 0);
                                ViewModelLocator.LoginRegisterVM.JumpPage( UserInfoPageEnum.Login);
                            });
                        }
                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            Toast.Show(op.OPRes?.Msg,WindowManagementHelper.GetWin<LoginRegisterWindow>(WindowsResources.LoginRegister), 1500);
                        });

                        OPLogHelper.PostOpLog(new LoginOurPlayEvent(true, "手机号注册", op.OPRes?.Msg), ViewModelLocator.UserInfoVM.UserInfo);
                    }
                }
                else {
                    // Builds the error text from the transport state in this order: status 0 means
                    // no response arrived and uses the client error message; any other non-OK
                    // status gives text like "http err code:500 InternalServerError"; an OK status
                    // with a WebExceptionStatus other than Success gives "network err code:...";
                    // otherwise the client error message is used as is.
                    string errinfo = "";
                    if (op.CurrentRespose.StatusCode != System.Net.HttpStatusCode.OK) {
                        if ((int)op.CurrentRespose.StatusCode == 0) {//无返回说明是远程服务器连接失败
                            errinfo = $"http err " + op.CurrentRespose.ErrorMessage;
                        }
                        else {
                            errinfo = $"http err code:{(int)op.CurrentRespose.StatusCode} {op.CurrentRespose.StatusCode}";
                        }
                    }
                    else if (op.WebExceptionStatusCode != WebExceptionStatus.Success) {
                        errinfo = $"network err code:{(int)op.WebExceptionStatusCode} {op.WebExceptionStatusCode}";
                    }
                    else {
                        errinfo = op.CurrentRespose.ErrorMessage;
                    }
                    // The text is shown as a toast, sent as a failed registration event and
                    // written to the Serilog error log.
                    ShowMsg( errinfo);

                    OPLogHelper.PostOpLog(new LoginOurPlayEvent(true, "手机号注册", errinfo), ViewModelLocator.UserInfoVM.UserInfo);

                    Serilog.Log.Logger.Error(errinfo);
                }




            });



        }

        /// <summary>
        /// Checks the fields in a fixed order and returns the message for the first failure: empty
        /// phone, phone format, empty password, password rules (IsValidPassword fills msg itself),
        /// empty SMS code, then agreement. Whitespace-only values count as empty. msg is empty only
        /// when it returns true.
        /// </summary>
        public bool AccountCheck(out string msg) {
            msg = "";
            if (string.IsNullOrWhiteSpace(UserID)) {
                msg = "手机号不能为空";
                return false;
            }
            if (!IsPhoneNum(UserID)) {
                msg = "请输入正确的手机号";
                return false;
            }
            if (string.IsNullOrWhiteSpace(Password)){
                msg = "密码不能为空";
                return false;
            }
            if (!IsValidPassword(Password,out msg)) {
                return false;
            }

            if (string.IsNullOrWhiteSpace(SMSCode)) {
                msg = "请输入有效验证码";
                return false;
            }

            if (!IsAgreement) {
                msg = "请同意用户条款";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Countdown timer for the SMS button; it is kept in a field so a new request can stop the
        /// previous countdown before starting another.
        /// </summary>
        protected DispatcherTimer smsTimer;
        /// <summary>
        /// Validates only the phone, then starts the countdown before the request is sent, so the
        /// button shows the wait at once.
        /// </summary>
        private void SubCode() {

            if (!SMSCheck(out string errStr)) {
                Toast.Show(errStr, WindowManagementHelper.GetWin<LoginRegisterWindow>(WindowsResources.LoginRegister), 1500);
                return;
            }

            // Remaining seconds, captured by the tick handler. Ticks come one second apart: the
            // first shows 59 and decrements, the 59th shows 1 and reaches zero, and the 60th sets
            // the resend text and stops the timer. Because the value stays under 60, time.Seconds
            // equals the whole remaining count.
            TimeSpan time = TimeSpan.FromSeconds(59);
            smsTimer?.Stop();
            // Created on the application dispatcher, so ticks run on the UI thread.
            smsTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, new EventHandler((sender, e) => {
                if (time == TimeSpan.Zero) {
                    SMSBtnStr = ("重新发送");
                    smsTimer.Stop();
                }
                else {
                    SMSBtnStr = $"{time.Seconds} 秒后重发";
                    time = time.Add(TimeSpan.FromSeconds(-1));
                }
            }), System.Windows.Application.Current.Dispatcher);
            smsTimer.Start();
            Task.Factory.StartNew(() => {
                // Requests a registration-type SMS code for the phone read from the backing field.
                NetSendSMSCode op = new NetSendSMSCode(accelerlib.NetService.Enum.OPSMSTYPE.register, _UserID);
                op.Fire();
                return op;
            }).ContinueWith((Task<NetSendSMSCode> rest) => {
                var op = rest.Result;
                // Code 1 toasts a sent message; any other code toasts the server message and
                // leaves the countdown running.
                if (op.CurrentRespose?.IsSuccessful ?? false) {
                    if (op.OPRes?.Code == 1) {
                        ShowMsg("发送成功！");
                    }
                    else {
                        ShowMsg(op.OPRes?.Msg);
                    }
                }
                else {
                    // On a transport failure the error text is built by the same rules as in
                    // SubRegister, then toasted and logged. The countdown is cut short by
                    // resetting the button text and stopping the timer, so the user can request
                    // again.
                    string errinfo = "";
                    if (op.CurrentRespose.StatusCode != System.Net.HttpStatusCode.OK) {
                        if ((int)op.CurrentRespose.StatusCode == 0) {//无返回说明是远程服务器连接失败
                            errinfo = $"http err " + op.CurrentRespose.ErrorMessage;
                        }
                        else {
                            errinfo = $"http err code:{(int)op.CurrentRespose.StatusCode} {op.CurrentRespose.StatusCode}";
                        }
                    }
                    else if (op.WebExceptionStatusCode != WebExceptionStatus.Success) {
                        errinfo = $"network err code:{(int)op.WebExceptionStatusCode} {op.WebExceptionStatusCode}";
                    }
                    else {
                        errinfo = op.CurrentRespose.ErrorMessage;
                    }
                    ShowMsg(errinfo);

                    Serilog.Log.Logger.Error(errinfo);
                    SMSBtnStr = "重新发送";
                    smsTimer.Stop();
                }




            });
        
        }

        /// <summary>
        /// A subset of AccountCheck used before sending a code: only the phone must be present and
        /// well formed.
        /// </summary>
        private bool SMSCheck(out string msg) {
            msg = "";
            if (string.IsNullOrWhiteSpace(UserID)) {
                msg = "手机号不能为空";
                return false;
            }
            if (!IsPhoneNum(UserID)) {
                msg = "请输入正确的手机号";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Posts the toast to the UI thread, so it can be called from task continuations.
        /// </summary>
        private void ShowMsg(string msg) {
            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                Toast.Show(msg, WindowManagementHelper.GetWin<LoginRegisterWindow>(WindowsResources.LoginRegister), 1500);
            });

        }

        /// <summary>
        /// Opens the agreement page in the default browser through the shell; UseShellExecute lets
        /// a URL be launched rather than an executable. Any failure is only logged.
        /// </summary>
        private void JumpAgreement() {
            try {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://op.gg/userAgreement") { UseShellExecute = true });
            }
            catch (Exception ex) {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Switches the shared login/register view to the WeChat QR login page.
        /// </summary>
        private void GoWeChatPage() {
            ViewModelLocator.LoginRegisterVM.JumpPage(UserInfoPageEnum.WeChatLogin);
        }

        #endregion


    }

}
