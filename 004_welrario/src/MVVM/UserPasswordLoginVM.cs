/*
 * Drives the account login page in two modes, password and SMS code: the view binds to the input
 * properties and commands, and the constructor wires each command to a private handler. PageInit,
 * run by LoadCommand, restores the stored account and picks the starting mode, and each mode
 * switch posts analytics events. UserLogin validates input and, in password mode, first asks the
 * server whether the account exists and has a password. It then sends the login request on a
 * worker thread and handles the reply through UI-thread dispatches. SubCode validates the phone
 * number, starts a countdown on the shared smsTimer, chooses the SMS type from the account status
 * and requests a code.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using welrario.Model.Enum;
using welrario.MVVM.Model.Enum;
using welrario.UI.CustomControl;
using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class UserPasswordLoginVM : ObservableObject
    {
        #region 属性
        private string _UserID;
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID
        {
            set => SetProperty(ref this._UserID, value);
            get => this._UserID;
        }

        private string _Password;
        /// <summary>
        /// 用户密码
        /// </summary>
        public string Password
        {
            set => SetProperty(ref this._Password, value);
            get => this._Password;
        }

        /// <summary>
        /// True while UserLogin is in progress. It is set only after input validation passes and is
        /// cleared in the finally block, which runs only after the awaited login continuation has
        /// finished.
        /// </summary>
        private bool _IsLogin;
        public bool IsLogin
        {
            set => SetProperty(ref this._IsLogin, value);
            get => this._IsLogin;
        }

        private bool _RememberAccount;
        /// <summary>
        /// 记住账号
        /// </summary>
        public bool RememberAccount
        {
            set => SetProperty(ref this._RememberAccount, value);
            get => this._RememberAccount;
        }

        private string _SMSCode;
        /// <summary>
        /// 验证码
        /// </summary>
        public string SMSCode
        {
            set => SetProperty(ref this._SMSCode, value);
            get => this._SMSCode;
        }

        private string _SMSBtnStr;
        /// <summary>
        /// 发送验证码按钮显示的文本
        /// </summary>
        public string SMSBtnStr
        {
            set => SetProperty(ref this._SMSBtnStr, value);
            get => this._SMSBtnStr;
        }

        private UserLoginMode _LoginMode;
        /// <summary>
        /// 登录方式
        /// </summary>
        public UserLoginMode LoginMode
        {
            // The setter posts a login analytics event on every assignment, including one that
            // leaves the mode unchanged. So each ChangeLoginMode or UserHistorySet call logs one
            // mode event in addition to its page-view event.
            set
            {
                SetProperty(ref this._LoginMode, value);
                // The event records PWD with the password label and every other mode with the SMS
                // label.
                OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, _LoginMode == UserLoginMode.PWD? EnumHelper.GetDescription(BILoginMode.Pwd) : EnumHelper.GetDescription(BILoginMode.Msg),"",true,false,EnumHelper.GetDescription(BILoginStatusType.Normal),""));
            }
            get => this._LoginMode;
        }
        #endregion

        #region Command
        public ICommand GoRegisterCommand { set; get; }


        public ICommand GoWeChatCommand { set; get; }

        public ICommand GoRetrievalPWCommand { set; get; }

        public ICommand UserLoginCommand { set; get; }

        public ICommand KeDownUserLoginCommand { set; get; }

        public ICommand RememberAccountChangedCommand { set; get; }


        //LoginMode切换
        public ICommand ChangeLoginModeCommand { set; get; }

        //发送验证码
        public ICommand SubCodeCommand { set; get; }

        //loadCommand
        public ICommand LoadCommand { set; get; }
        #endregion

        /// <summary>
        /// Reads the saved remember-account flag before RememberAccountChangedCommand is wired.
        /// Assigning RememberAccount here only raises a change notification and does not write the
        /// setting back.
        /// </summary>
        public UserPasswordLoginVM()
        {
            GoRegisterCommand = new RelayCommand(GoRegisterPage);
            GoWeChatCommand = new RelayCommand(GoWeChatPage);
            UserLoginCommand = new RelayCommand(UserLogin);
            GoRetrievalPWCommand = new RelayCommand(GoRetrievalPW);
            KeDownUserLoginCommand = new RelayCommand<KeyEventArgs>(KeyDownLogin);
            RememberAccount = OPNetGlobalSetting.GetRememberAccountStatus();
            RememberAccountChangedCommand = new RelayCommand(RememberAccountChanged);
            ChangeLoginModeCommand = new RelayCommand(ChangeLoginMode);
            SubCodeCommand = new RelayCommand(SubCode);
            LoadCommand = new RelayCommand(PageInit);

        }

        #region helper方法
        /// <summary>
        /// Run by LoadCommand when the page loads; it restores the stored account and resets the
        /// SMS button to its initial text.
        /// </summary>
        private void PageInit()
        {
            UserHistorySet();
            SMSBtnStr = "发送验证码";
        }

        private void GoRetrievalPW()
        {
            // Passes the password reset address to explorer.exe. UserLogin also calls this when
            // the account has no password set.
            System.Diagnostics.Process.Start("explorer.exe", "https://user.accounts.example/resetpasswd/");
        }

        // 记住账号切换
        private void RememberAccountChanged()
        {
            // Persists the checkbox state immediately, so the binding must have updated
            // RememberAccount before this command runs.
            OPNetGlobalSetting.SetRememberAccountStatus(RememberAccount);
        }

        /// <summary>
        /// Lets Enter in an input box start the same login path as the login button, including
        /// validation and the IsLogin flag.
        /// </summary>
        private void KeyDownLogin(KeyEventArgs e)
        {
            // 按下回车
            if (e.Key == Key.Enter)
            {
                UserLogin();
            }
        }

        /// <summary>
        /// Any mode other than PWD counts as SMS here, so it switches to PWD. The page-view event
        /// is built after the switch, so it reports the page now being shown.
        /// </summary>
        private void ChangeLoginMode()
        {
            if (LoginMode == UserLoginMode.PWD)
            {
                LoginMode = UserLoginMode.SMS;
            }
            else
            {
                LoginMode = UserLoginMode.PWD;
            }
            var pageView = new PageViewEvent(new BIExposeInfo { current_page = LoginMode == UserLoginMode.PWD ? BIAppPage.LoginPwd : BIAppPage.LoginMessage });
            OPLogHelper.PostOpLog(pageView, ViewModelLocator.UserInfoVM?.UserInfo);
        }


        // 用户历史设置
        private void UserHistorySet()
        {
            // Restores the last account from the local key-value store. A missing key leaves the
            // current property value as it is.
            if (OPNetGlobalSetting.MK.TryGetString("user_id", out string id))
            {
                UserID = id;
            }
            if (OPNetGlobalSetting.MK.TryGetString("user_pw", out string pw))
            {
                Password = pw;
            }

            // A non-blank password selects password mode. For example, on a first load where the
            // store holds only user_id, Password stays empty and the SMS page opens.
            if (string.IsNullOrWhiteSpace(Password))
            {
                LoginMode = UserLoginMode.SMS;
            }
            else
            {
                LoginMode = UserLoginMode.PWD;
            }
            ViewModelLocator.UserMainPageVM.HistoryPage.Last();

            var pageView = new PageViewEvent(new BIExposeInfo { current_page = LoginMode == UserLoginMode.PWD ? BIAppPage.LoginPwd : BIAppPage.LoginMessage });
            OPLogHelper.PostOpLog(pageView, ViewModelLocator.UserInfoVM?.UserInfo);
        }
        // 用户登录需要的账号检测
        private async void UserLogin()
        {
            try
            {
                if (!AccountCheck(out string msg, LoginMode))
                {
                    Toast.Show(msg, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                    return;
                }

                IsLogin = true;

                // In password mode the account status is checked before credentials are sent. Only
                // a successful status reply can stop the flow here; when the status request itself
                // fails, execution continues to the login request.
                if (LoginMode == UserLoginMode.PWD && _UserID is not null && _Password is not null)
                {
                    var res1 = await Task.Run(() =>
                    {
                        var net = new NetGetUidStatus(_UserID);
                        net.Fire();
                        return net;
                    });

                    if (res1.CurrentRespose.IsSuccessful == true)
                    {
                        if (res1.Res == null)
                        {
                            ShowMsg("获取手机号状态为空");
                            return;
                        }
                        // IsRegister 0 sends the user to the register page and IsSetPwd 0 opens
                        // the reset page. Both end the attempt without a login request.
                        if (res1.Res.IsRegister == 0)
                        {
                            GoRegisterPage();
                            ShowMsg("账号不存");
                            return;
                        }
                        else if (res1.Res.IsSetPwd == 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Toast.Show("账号密码未设置", WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                            });


                            GoRetrievalPW();
                            OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, "密码登录", "账号密码未设置", false, false, "", ""), ViewModelLocator.UserInfoVM.UserInfo);
                            return;
                        }
                    }
                }

                // The request runs on a worker thread and the reply is handled in the
                // continuation, which normally runs off the UI thread. That is why the UI changes
                // inside it go through DispatcherHelper.CheckBeginInvokeOnUI or ShowMsg.
                await Task.Factory.StartNew(() =>
                {
                    NetUserLogin? userLoginNet = null;
                    // Password mode sends NORMAL with the password and an empty code; SMS mode
                    // sends SINGLE with an empty password and the entered code.
                    if (LoginMode == UserLoginMode.PWD)
                    {
                        userLoginNet = new NetUserLogin(_UserID, OPLOGINTYPE.NORMAL, _Password, "");
                    }
                    else
                    {
                        userLoginNet = new NetUserLogin(_UserID, OPLOGINTYPE.SINGLE, "", _SMSCode);
                    }
                    userLoginNet.Fire();
                    return userLoginNet;

                }).ContinueWith((rest) =>
                {
                    var res = rest.Result;

                    if (res.CurrentRespose?.IsSuccessful == true)
                    {
                        // A transport success can still carry a business failure: any code other
                        // than 1 shows the server's message and stops.
                        if (res.OPRes?.Code != 1)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Toast.Show(res.OPRes?.Msg, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                            });
                            return;
                        }

                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // Flag 1 means success; other flag values are turned into a message by
                            // the switch below.
                            if (res.UserInfo.Flag == 1)//用户登录成功
                            {
                                // 如果是密码登录则保存账号密码
                                if (this.LoginMode == UserLoginMode.PWD)
                                {
                                    ViewModelLocator.LoginRegisterVM.SaveUserIDPW(UserID, Password, res.UserInfo.Rid);
                                }
                                else
                                {
                                   // In SMS mode the stored user_id is compared with the entered
                                   // one, and SaveUserID gets true only when they differ, for
                                   // example when a phone number other than the saved one logs in.
                                   OPNetGlobalSetting.MK.TryGetString("user_id", out string uid);
                                    if (uid != UserID)
                                    {
                                        ViewModelLocator.LoginRegisterVM.SaveUserID(UserID, res.UserInfo.Rid, true);
                                    }
                                    else
                                    {
                                        ViewModelLocator.LoginRegisterVM.SaveUserID(UserID, res.UserInfo.Rid, false);
                                    }
                                }

                                // Setting the user info first means the success event below is
                                // posted with the new user's info. The login window is closed
                                // last.
                                ViewModelLocator.UserInfoVM.SetUserInfo(res.UserInfo, true);
                                ViewModelLocator.UserInfoVM.CheckUserInfoAsync(false, false, false);
                                OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, this.LoginMode == UserLoginMode.PWD ? "密码登录" : "短信登录", "", true, false, "", ""), ViewModelLocator.UserInfoVM.UserInfo);
                                WindowManagementHelper.WinClose(WindowsResources.LoginRegister, true);
                            }
                            else
                            {
                                string err = "";
                                // Flags 2, 4, 5 and 100 map to fixed messages; any other flag
                                // leaves err empty, so the toast shows an empty string. For
                                // example, Flag 4 shows the wrong-password message, and Flag 2
                                // also attaches the entered account to the failure event.
                                switch (res.UserInfo.Flag)
                                {
                                    case 2:
                                        err = "账号不存在";
                                        break;
                                    case 4:
                                        err = "密码错误";
                                        break;
                                    case 5:
                                        err = "验证码过期或有误";
                                        break;
                                    case 100:
                                        err = "未知错误";
                                        break;
                                }

                                Toast.Show(err, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                                OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, this.LoginMode == UserLoginMode.PWD ? "密码登录" : "短信登录", err, false, false, "", res.UserInfo.Flag == 2 ? _UserID : ""), ViewModelLocator.UserInfoVM.UserInfo);

                            }
                        });
                    }
                    else
                    {
                        // Builds the error text from the transport state in priority order: a
                        // non-OK HTTP status, then a network exception status, then the raw error
                        // message. Status 0 means no HTTP status was received and gives "http err
                        // " plus the error message; a 500 reply gives "http err code:500
                        // InternalServerError".
                        string msg = "";
                        if (res.CurrentRespose.StatusCode != HttpStatusCode.OK)
                        {
                            if (res.CurrentRespose.StatusCode == 0)
                                msg = "http err " + res.CurrentRespose.ErrorMessage;
                            else
                                msg = $"http err code:{(int)res.CurrentRespose.StatusCode} {res.CurrentRespose.StatusCode}";
                        }
                        else if (res.WebExceptionStatusCode != WebExceptionStatus.Success)
                        {
                            msg = $"network err code:{(int)res.WebExceptionStatusCode} {res.WebExceptionStatusCode}";
                        }
                        else
                            msg = res.CurrentRespose.ErrorMessage;
                        ShowMsg(msg);
                        OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, this.LoginMode == UserLoginMode.PWD ? "密码登录" : "短信登录", msg, false, false, "", ""), ViewModelLocator.UserInfoVM.UserInfo);
                        Log.Logger.Information(msg);
                    }
                });
            }
            finally
            {
                IsLogin = false;
            }
        }

        /// <summary>
        /// Marshals the toast onto the UI thread so that background continuations can call it. The
        /// toast is anchored to the login/register window.
        /// </summary>
        public void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Toast.Show(msg, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
            });
        }

        // 前往注册页面
        private void GoRegisterPage()
        {
            ViewModelLocator.LoginRegisterVM.JumpPage(UserInfoPageEnum.Register);
        }

        //前往微信登录页面
        private void GoWeChatPage()
        {
            ViewModelLocator.LoginRegisterVM.JumpPage(UserInfoPageEnum.WeChatLogin);
        }


        /// <summary>
        /// Checks the account first, then the field the mode needs, and returns false at the first
        /// empty or whitespace-only value with its message in msg. msg is empty whenever true is
        /// returned.
        /// </summary>
        public bool AccountCheck(out string msg, UserLoginMode mode)
        {
            msg = "";
            if (string.IsNullOrWhiteSpace(UserID))
            {
                msg = "账号不能为空";
                return false;
            }
            if (mode == UserLoginMode.PWD)
            {
                if (string.IsNullOrWhiteSpace(Password))
                {
                    msg = "密码不能为空";
                    return false;
                }
            }
            else if (string.IsNullOrWhiteSpace(SMSCode))
            {
                msg = "验证码不能为空";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handler for the send-code button. After the phone check, the countdown starts before any
        /// request so the button text changes at once; the status-lookup and transport failure
        /// paths reset the text to the resend label and stop the timer.
        /// </summary>
        private async void SubCode()
        {
            string msg;
            if (!SMSCheck(out msg))
            {
                Toast.Show(msg, WindowManagementHelper.GetWin<OPWIN.LoginRegisterWindow>(WindowsResources.LoginRegister));
                return;
            }

            // Each tick shows the value before decrementing it. The first tick shows 59, the 59th
            // shows 1 and leaves spare at zero, and the 60th shows the resend text and stops,
            // about one minute in all.
            var spare = TimeSpan.FromSeconds(59);
            // Stopping the previous timer before replacing it keeps a repeated click from running
            // two countdowns that both write SMSBtnStr.
            smsTimer?.Stop();
            smsTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (sender, e) =>
            {
                if (spare == TimeSpan.Zero)
                {
                    SMSBtnStr = "重新发送";
                    smsTimer.Stop();
                    return;
                }
                SMSBtnStr = $"{spare.Seconds} 秒后重发";
                spare = spare.Add(TimeSpan.FromSeconds(-1));
            }, Application.Current.Dispatcher);

            smsTimer.Start();
            var smsType = OPSMSTYPE.LOGIN_USED;
            //通过手机号查询账户状态，决定验证码类型
            if (!string.IsNullOrWhiteSpace(UserID))
            {
                var res1 = await Task.Run(() =>
                {
                    var net = new NetGetUidStatus(UserID);
                    net.Fire();
                    return net;
                });

                if (res1.CurrentRespose.IsSuccessful == true)
                {
                    if (res1.Res == null)
                    {
                        ShowMsg("获取手机号状态为空");
                        SMSBtnStr = "重新发送";
                        smsTimer.Stop();
                        return;
                    }
                    // The type stays LOGIN_USED only in SMS mode for an unregistered number;
                    // password mode or a registered number selects REGISTER_USED.
                    if (LoginMode != UserLoginMode.SMS || res1.Res.IsRegister != 0)//如果登录状态为密码登录，或者手机号已注册
                    {
                        smsType = OPSMSTYPE.REGISTER_USED;
                    }
                }
                else
                {
                    ShowMsg("获取手机号状态失败");
                    SMSBtnStr = "重新发送";
                    smsTimer.Stop();
                    return;
                }
            }


            // Same worker-plus-continuation pattern as UserLogin. A business code other than 1
            // shows the server message but leaves the countdown running, while a transport failure
            // resets the button.
            await Task.Factory.StartNew(() =>
            {
                //开始发送短信验证码
                var netSMS = new NetSendSMSCode(smsType, _UserID);
                netSMS.Fire();
                return netSMS;
            }).ContinueWith((rest) =>
            {
                //发送短信回调，如果成功提示“发送成功！”
                var netSMSCode = rest.Result;
                if (netSMSCode.CurrentRespose?.IsSuccessful == true)
                {
                    if (netSMSCode.OPRes?.Code != 1)
                    {
                        ShowMsg(netSMSCode.OPRes?.Msg);
                        return;
                    }
                    ShowMsg("发送成功！");
                }
                else
                {
                    string msg = "";
                    if (netSMSCode.CurrentRespose.StatusCode != HttpStatusCode.OK)
                    {
                        if (netSMSCode.CurrentRespose.StatusCode == 0)
                            msg = "http err " + netSMSCode.CurrentRespose.ErrorMessage;
                        else
                            msg = $"http err code:{(int)netSMSCode.CurrentRespose.StatusCode} {netSMSCode.CurrentRespose.StatusCode}";
                    }
                    else if (netSMSCode.WebExceptionStatusCode != WebExceptionStatus.Success)
                    {
                        msg = $"network err code:{(int)netSMSCode.WebExceptionStatusCode} {netSMSCode.WebExceptionStatusCode}";
                    }
                    else
                        msg = netSMSCode.CurrentRespose.ErrorMessage;
                    ShowMsg(msg);
                    Log.Logger.Error(msg);
                    SMSBtnStr = "重新发送";
                    smsTimer.Stop();
                }
            });
        }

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
        #endregion

        /// <summary>
        /// Shared across SubCode calls so that a new request can stop the running countdown. It
        /// stays null until the first send creates it.
        /// </summary>
        protected DispatcherTimer smsTimer;
    }
}
