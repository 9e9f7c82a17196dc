/*
 * View model for the page that ties a WeChat identity to a phone account: the user enters a phone
 * number, password and SMS code, can request the code, and then submits. Requesting a code
 * validates the phone number, starts a one-second DispatcherTimer countdown on the button caption,
 * and sends NetSendSMSCode off the UI thread. Submitting validates every field and raises
 * IsWeChatBind while NetWechatRegister runs in the background with the OpenId and nickname held by
 * the login/register view model. On success it refreshes user info, saves the credentials and
 * closes the login window; otherwise it toasts and logs the error. Results return to the UI thread
 * through DispatcherHelper.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using System;
using System.Drawing.Imaging;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;
using Serilog;
using System.Reflection;
using welrario.MVVM.Model;
using System.Runtime.Versioning;
using welrario.UI.CustomControl;
using Newtonsoft.Json;
using accelerlib;
using System.Security.Cryptography;
using System.Windows.Ink;
using accelerlib.OpLog.Model;
using accelerlib.OpLog;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.NetService.Enum;
using static welrario.Model.WindowsResources;
using welrario.MVVM.Model.Enum;
using System.Linq.Expressions;
using RestSharp;
using System.Security.Policy;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class WeChatBindViewModel : ObservableObject
    {
        /// <summary>
        /// 用户名
        /// </summary>
        private string _UserID;
        /// <summary>
        /// Holds the phone number. It is validated as a phone number and sent as the account name
        /// for both the SMS request and the registration.
        /// </summary>
        public string UserID
        {
            get { return _UserID; }
            set
            {
                SetProperty(ref _UserID, value);
            }
        }

        private string _Password;
        public string Password
        {
            get { return _Password; }
            set
            {
                SetProperty(ref _Password, value);
            }
        }

        private string _SMSCode;
        public string SMSCode
        {
            get { return _SMSCode; }
            set
            {
                SetProperty(ref _SMSCode, value);
            }
        }

        /// <summary>
        /// Caption of the SMS button, rewritten once a second by the countdown in SubCode.
        /// </summary>
        private string _SMSBtnStr;
        public string SMSBtnStr
        {
            get { return _SMSBtnStr; }
            set
            {
                SetProperty(ref _SMSBtnStr, value);
            }
        }

        /// <summary>
        /// Starts as true, so the agreement rule in AccountCheck passes unless the user unticks it.
        /// </summary>
        private bool _IsAgreement = true;
        public bool IsAgreement
        {
            get { return _IsAgreement; }
            set
            {
                SetProperty(ref _IsAgreement, value);
            }
        }

        /// <summary>
        /// True while the registration request is in flight. It is set before the background task
        /// starts and reset on the UI thread as soon as the response arrives, whatever the outcome.
        /// </summary>
        private bool _IsWeChatBind;
        public bool IsWeChatBind
        {
            get { return _IsWeChatBind; }
            set
            {
                SetProperty(ref _IsWeChatBind, value);
            }
        }

        public ICommand GoLoginPageCommand { get; set; }
        public ICommand GoWeChatCommand { get; set; }
        public ICommand JumpAgreementCommand { get; set; }

        public ICommand SubCodeCommand { get; set; }
        public ICommand SubRegisterCommand { get; set; }
        public ICommand KeyDownRegisterCommand { get; set; }
        public ICommand PageLoadedCommand { get; set; }
   
        /// <summary>
        /// Countdown for the SMS button; each SubCode call replaces it. It is held per instance,
        /// and this view model is registered as transient in ViewModelLocator, so each read of
        /// UserWeChatBindVM gets its own timer.
        /// </summary>
        protected DispatcherTimer smsTimer;
        public WeChatBindViewModel()
        {
            GoLoginPageCommand = new RelayCommand(GoLoginPage);
            GoWeChatCommand = new RelayCommand(GoWeChatPage);
            JumpAgreementCommand = new RelayCommand(JumpAgreement);
            SubCodeCommand = new RelayCommand(SubCode);
            SubRegisterCommand = new RelayCommand(SubRegister);
            KeyDownRegisterCommand = new RelayCommand<KeyEventArgs>(KeyDownLogin);
            // Reports a page-view event for the bind page each time the page loads. If UserInfoVM
            // resolves to null, null user info is passed.
            PageLoadedCommand = new RelayCommand(() =>
            {
                PageViewEvent evt = new PageViewEvent(new BIExposeInfo()
                {
                    current_page = BIAppPage.UserWeChatBindPage
                });
                OPLogHelper.PostOpLog(evt, ViewModelLocator.UserInfoVM?.UserInfo);
            });
            SMSBtnStr = "发送验证码";
        }

        private void KeyDownLogin(KeyEventArgs e)
        {
            // Pressing Enter in the form takes the same path as the submit button, including
            // validation.
            if (e.Key == Key.Enter)
            {
                SubRegister();
            }
        }

        private void GoLoginPage()
        {
            ViewModelLocator.LoginRegisterVM.JumpPage(welrario.Model.Enum.UserInfoPageEnum.Login);
        }

        private void SubRegister()
        {
            // Validation runs on the UI thread before any network call. The message of the first
            // rule that fails is toasted and nothing is sent.
            if (!AccountCheck(out string err))
            {
                Toast.Show(err, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                return;
            }
            IsWeChatBind = true;
            // The blocking Fire call runs on a pool thread so the UI stays responsive. The
            // continuation receives the finished request object.
            Task.Factory.StartNew<NetWechatRegister>(() =>
            {
                // The WeChat identity comes from LoginRegisterVM. The phone, code and password are
                // read from the backing fields when the task runs.
                var userinfo = ViewModelLocator.LoginRegisterVM.WeChatBindUserInfo;
                var netWXRegister = new NetWechatRegister(userinfo.OpenId, userinfo.WXNickName, _UserID, _SMSCode, _Password);
                netWXRegister.Fire();
                return netWXRegister;

            }).ContinueWith(async rest =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    IsWeChatBind = false;
                });

                var res = rest.Result;
                // A missing response counts as a failure and falls to the error branch. A
                // successful transport with an OPRes.Code other than 1 is a server-side refusal,
                // and the server's message is shown as it is.
                if (res.CurrentRespose?.IsSuccessful ?? false)
                {
                    if (res.OPRes?.Code != 1)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Toast.Show(res.OPRes?.Msg, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                        });
                        //登录日志上报
                        OPLogHelper.PostOpLog(new LoginDradeVoEvent(true, "微信号注册", res.OPRes?.Msg, false, false, "", ""), ViewModelLocator.UserInfoVM.UserInfo);
                    }
                    else
                    {

                        // The refresh is awaited before the UI block below. Credentials are
                        // therefore saved and the window closed only after CheckUserInfo returns,
                        // and the success log carries the refreshed user info.
                        await Task.Run(() =>
                        {
                            //快速登录获取更新Userinfo
                            ViewModelLocator.UserInfoVM.CheckUserInfo(false, false, false);
                            Log.Logger.Debug($"update user info");

                        });
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // Stores the phone number and password together with the Rid from the
                            // registration response, then closes the login/register window.
                            ViewModelLocator.LoginRegisterVM.SaveUserIDPW(UserID, Password, res.UserInfo.Rid);
                            //登录日志上报
                            OPLogHelper.PostOpLog(new LoginDradeVoEvent(true, "微信号注册", "", true, false, "", ""), ViewModelLocator.UserInfoVM.UserInfo);
                            WindowManagementHelper.WinClose(WindowsResources.LoginRegister, true);
                        });
                    }

                }
                else
                {
                    // Builds a one-line error message. A status of 0 carries no HTTP code, so the
                    // response's ErrorMessage is used. Any other non-OK status shows its number
                    // and name; for example, 502 gives "http err code:502 BadGateway". Otherwise a
                    // failed WebExceptionStatus is reported, and as a last resort the raw
                    // ErrorMessage.
                    string responseError = "";
                    if (res.CurrentRespose.StatusCode != HttpStatusCode.OK)
                    {
                        if ((int)res.CurrentRespose.StatusCode == 0)
                        {
                            responseError = $"http err " + res.CurrentRespose.ErrorMessage;
                        }
                        else
                        {
                            responseError = $"http err code:{(int)res.CurrentRespose.StatusCode} {res.CurrentRespose.StatusCode}";
                        }
                    }
                    else if (res.WebExceptionStatusCode != WebExceptionStatus.Success)
                    {
                        responseError = $"network err code:{(int)res.WebExceptionStatusCode} {res.WebExceptionStatusCode}";
                    }
                    else
                    {
                        responseError = res.CurrentRespose.ErrorMessage;
                    }
                    ShowMsg(responseError);
                    OPLogHelper.PostOpLog(new LoginDradeVoEvent(true, "微信号注册", responseError, false, false, "", ""), ViewModelLocator.UserInfoVM.UserInfo);
                    Log.Logger.Error(responseError);
                }
            });
        }

        /// <summary>
        /// Can be called from any thread: the toast is marshalled to the UI thread and attached to
        /// the login/register window.
        /// </summary>
        public void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Toast.Show(msg, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
            });
        }

        private void SubCode()
        {
            // Requesting a code needs only the phone number, so SMSCheck applies just the two
            // phone rules that also open AccountCheck.
            if (!SMSCheck(out string err))
            {
                Toast.Show(err, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                return;
            }
            // Countdown trace: the first tick, one second after Start, shows "59 秒后重发" and
            // decrements. The tick that shows 1 leaves time at zero, so the sixtieth tick restores
            // "重新发送" and stops the timer. time.Seconds is enough here because the span never
            // reaches a minute.
            TimeSpan time = TimeSpan.FromSeconds(59);
            // Stops any countdown still running from an earlier request, so two timers never write
            // the caption at once.
            smsTimer?.Stop();
            // The lambda captures the local time variable, so each timer owns its own countdown.
            smsTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (object o, EventArgs e) =>
            {
                if (time == TimeSpan.Zero)
                {
                    SMSBtnStr = "重新发送";
                    smsTimer.Stop();
                    return;
                }
                SMSBtnStr = $"{time.Seconds} 秒后重发";
                time = time.Add(TimeSpan.FromSeconds(-1));
            }, Application.Current.Dispatcher);
            smsTimer.Start();
            // The request is sent right after the countdown starts, so the button already shows
            // the wait while the request is in flight.
            Task.Factory.StartNew<NetSendSMSCode>(() =>
            {
                var send = new NetSendSMSCode(OPSMSTYPE.Register, _UserID);
                send.Fire();
                return send;

            }).ContinueWith(rest =>
            {
                var res = rest.Result;
              
                if (res.CurrentRespose?.IsSuccessful ?? false)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // Both server outcomes are toasted on the UI thread. After a server-side
                        // refusal the countdown keeps running.
                        if (res.OPRes?.Code != 1)
                        {
                            Toast.Show(res.OPRes?.Msg, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                        }
                        else
                        {
                            Toast.Show("发送成功！", WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                        }
                    });
                }
                else
                {
                    // Builds the same error text as in SubRegister. On a transport failure the
                    // caption is reset and the countdown stopped, so the user can retry at once.
                    string responseError = "";
                    if (res.CurrentRespose.StatusCode != HttpStatusCode.OK)
                    {
                        if ((int)res.CurrentRespose.StatusCode == 0)
                        {
                            responseError = $"http err " + res.CurrentRespose.ErrorMessage;
                        }
                        else
                        {
                            responseError = $"http err code:{(int)res.CurrentRespose.StatusCode} {res.CurrentRespose.StatusCode}";
                        }
                    }
                    else if (res.WebExceptionStatusCode != WebExceptionStatus.Success)
                    {
                        responseError = $"network err code:{(int)res.WebExceptionStatusCode} {res.WebExceptionStatusCode}";
                    }
                    else
                    {
                        responseError = res.CurrentRespose.ErrorMessage;
                    }
                    ShowMsg(responseError);
                    Log.Logger.Error(responseError);
                    SMSBtnStr = "重新发送";
                    // 发送失败停止注册页面的定时器
                    smsTimer.Stop();
                }
            });
        }

        private void JumpAgreement()
        {
            // A failure to launch the shell is logged with the method name and swallowed, so the
            // command does not throw into the UI.
            try
            {
                string url = "";
                ProcessStartInfo processStartInfo = new ProcessStartInfo(url) { UseShellExecute = true };
                Process.Start(processStartInfo);
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, MethodBase.GetCurrentMethod().Name);
            }
        }
        private void GoWeChatPage()
        {
            ViewModelLocator.LoginRegisterVM.JumpPage(welrario.Model.Enum.UserInfoPageEnum.WeChatLogin);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: empty phone, phone format,
        /// empty password, password rules (whose message comes from RegexHelper), empty SMS code,
        /// then agreement. A true result comes with an empty msg.
        /// </summary>
        public bool AccountCheck(out string msg)
        {
            msg = "";
            if (string.IsNullOrWhiteSpace(UserID))
            {
                msg = "手机号不能为空";
                return false;
            }
            if (!RegexHelper.IsPhoneNum(UserID))
            {
                msg = "请输入正确的手机号";
                return false;
            }
            if (string.IsNullOrWhiteSpace(Password))
            {
                msg = "密码不能为空";
                return false;
            }
            if (!RegexHelper.IsValidPassword(Password, out msg))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(SMSCode))
            {
                msg = "请输入有效验证码";
                return false;
            }
            if (!IsAgreement)
            {
                msg = "请同意用户条款";
                return false;
            }
            return true;
        }



        /// <summary>
        /// Used before sending a code; it returns the same messages as AccountCheck for the two
        /// phone rules.
        /// </summary>
        private bool SMSCheck(out string msg)
        {
            msg = "";
            if (string.IsNullOrWhiteSpace(UserID))
            {
                msg = "手机号不能为空";
                return false;
            }
            if (!RegexHelper.IsPhoneNum(UserID))
            {
                msg = "请输入正确的手机号";
                return false;
            }
            return true;
        }
    }
}
