/*
 * Runs WeChat QR login inside an embedded Miniblink browser. On page load a one-shot 500 ms timer
 * fetches the QR login URL from the server and loads it, and each DocumentReady arms a one-shot
 * 1-second poll. While the browser is on a WeChat host, a poll copies the QR image into QrSource
 * and mirrors the scan or cancel state into InfoText. Once the browser is redirected elsewhere,
 * the poll sends the URL's code parameter to the server check, which logs the user in, opens the
 * phone-binding page or shows an error. CheckTokenFinish stops further checks after a response,
 * and Dispose, run on unload, stops both timers.
 */
using accelerlib;
using accelerlib.Extension;
using accelerlib.NetService;
using HtmlAgilityPack;
using Miniblink;
using WpfMiniBlink;
using Newtonsoft.Json;
using welrario.Model;
using welrario.Model.Enum;
using welrario.OPPage;
using welrario.OPWIN;
using welrario.UI.CustomControl;
using RestSharp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Window = System.Windows.Window;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace welrario.MVVM {
    using accelerlib.OpLog.Model;
    using accelerlib.OpLog;
    using welrario.UI.Converter;

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class UserWeChatLoginViewModel : ObservableObject, IDisposable {
        #region property \ command

        /// <summary>
        /// Status line shown with the QR code; polls and the server check replace its text.
        /// </summary>
        private string _InfoText = "请使用微信扫码登录";
        public string InfoText {
            get => _InfoText;
            set => SetProperty(ref _InfoText, value);
        }
        /// <summary>
        /// QR image downloaded from the WeChat page; it is replaced only when the image source
        /// changes or no image is loaded yet.
        /// </summary>
        private ImageSource _QrSource;
        public ImageSource QrSource {
            get => _QrSource;
            set => SetProperty(ref _QrSource, value);
        }
        public ICommand WeChatLoadedCommand { get; set; }
        public ICommand WeChatClosedCommand { get; set; }
        public ICommand GoPwLoginCommand { get; set; }

        #endregion property \ command

        #region private

        /// <summary>
        /// Browser control taken from the page in WeChatLoaded.
        /// </summary>
        MiniblinkBrowser browser { get; set; }
        /// <summary>
        /// The src of the QR image now shown, compared on each poll to skip downloading it again.
        /// </summary>
        private string QrSourceUrl { get; set; }
        /// <summary>
        /// URL returned by NetGetWechatQR and loaded into the browser; Dispose clears it.
        /// </summary>
        private string WeChatUrl { get; set; }

        /// <summary>
        /// One-shot timer that fetches the QR URL off the UI thread 500 ms after the page loads.
        /// </summary>
        System.Timers.Timer WeChatLoginTimer { get; set; }
        /// <summary>
        /// One-shot 1-second poll timer, re-armed after each tick and by every DocumentReady.
        /// </summary>
        System.Timers.Timer QrInfoTimer { get; set; }

        /// <summary>
        /// Set by Dispose; after that, Browser_DocumentReady does not create a poll timer.
        /// </summary>
        private bool Is_Dispose { get; set; }

        /// <summary>
        /// Browser URL copied on the UI thread for the code lookup.
        /// </summary>
        private string weburl { get; set; }
        /// <summary>
        /// Set once the login check returns a successful HTTP status; later polls then return at
        /// once without reading the page.
        /// </summary>
        private bool CheckTokenFinish { get; set; }

        #endregion private

        #region relativeCommand

        public UserWeChatLoginViewModel() {
            WeChatLoadedCommand = new RelayCommand<RoutedEventArgs>(WeChatLoaded);
            WeChatClosedCommand =new RelayCommand<RoutedEventArgs>( WeChatUnload);
            GoPwLoginCommand = new RelayCommand(GoPwLogin);
        }

        /// <summary>
        /// Unloading the page disposes this view model, which ends both timers.
        /// </summary>
        private void WeChatUnload(RoutedEventArgs wechat_page) {
            Dispose();
        }

        /// <summary>
        /// Logs a page-view event with the last page in the history as the previous page, then
        /// takes the browser from the event source, which must be a UserWeChatLogin page.
        /// HistoryPage.Last() needs at least one history entry.
        /// </summary>
        private void WeChatLoaded(RoutedEventArgs wechat_page) {

            var lastPage = ViewModelLocator.UserMainPageVM.HistoryPage.Last();
            PageViewEvent e = new PageViewEvent(new BIExposeInfo() { current_page = BIAppPage.页面_微信登录, front_page = BusinessObjectConverters.GetBIPage(lastPage) });
            OPLogHelper.PostOpLog(e, ViewModelLocator.UserInfoVM?.UserInfo);

            //页面加载完成
            UserWeChatLogin page = wechat_page.Source as UserWeChatLogin;
            browser = page.webbrows;
            // Subscribed before the QR URL is loaded, so the first document load starts polling.
            browser.DocumentReady += Browser_DocumentReady;

            WeChatLoginTimer = new System.Timers.Timer();
            WeChatLoginTimer.Interval = 500;
            WeChatLoginTimer.Elapsed += WeChatLoginTimer_Elapsed;

            // AutoReset false makes this a single fetch; the timer does not retry a failed fetch.
            WeChatLoginTimer.AutoReset = false;

            WeChatLoginTimer.Start();
        }

        private void GoPwLogin() {
            ViewModelLocator.LoginRegisterVM.JumpPage(UserInfoPageEnum.Login);
        }
        /// <summary>
        /// Creates the poll timer on the first document load unless disposed; later loads only
        /// restart the existing timer, so the Elapsed handler is attached once.
        /// </summary>
        private void Browser_DocumentReady(object sender, Miniblink.DocumentReadyEventArgs e) {
            if (QrInfoTimer == null && !Is_Dispose) {
                QrInfoTimer = new System.Timers.Timer();
            
            
            QrInfoTimer.Interval = 1000;
            QrInfoTimer.Elapsed += QrInfoTimer_Elapsed;
            QrInfoTimer.AutoReset = false;
            }
            QrInfoTimer?.Start();
        }

        /// <summary>
        /// Runs on a pool thread; the page inspection is posted to the UI thread, where the browser
        /// is read.
        /// </summary>
        private void QrInfoTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            try {
                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    if (CheckTokenFinish) {
                        return;
                    }
                    var url = browser?.Url;
                    var html = browser.HTML;
                    // On the WeChat host the page still shows the QR code; any other URL means
                    // WeChat has redirected back after authorization.
                    if (url.ContainsEx("weixin.qq.com", StringComparison.OrdinalIgnoreCase)) {
                        try {
                            // Parses only once the page has a title, and swallows parse errors, so
                            // a half-built page waits for the next poll.
                            if (!string.IsNullOrWhiteSpace(browser.DocumentTitle)) {
                                HtmlDocument doc = new HtmlDocument();
                                doc.LoadHtml(html);
                                var wrp_code = doc.DocumentNode.SelectNodes("//div [@class='wrp_code']");
                                if (wrp_code != null) {
                                    // Takes the src of the QR image; it is a relative path, so the
                                    // download below puts the WeChat host in front of it.
                                    var src = wrp_code.FirstOrDefault().SelectSingleNode("//img [@class='qrcode lightBorder']").Attributes["src"].Value;

                                    // Downloads only when the src has changed or no image is shown
                                    // yet, which refreshes the QR when WeChat replaces it.
                                    if (QrSourceUrl != src || QrSource == null) {
                                        try {
                                            WebClient wc = new WebClient();
                                            // Decodes the downloaded bytes into a BitmapImage and
                                            // stores it with its src; a null result leaves both
                                            // unchanged, so the next poll tries again.
                                            wc.DownloadDataCompleted += (sender, e) => {
                                                try {
                                                    if (e.Result == null) return;
                                                    BitmapImage loadimg = new BitmapImage();
                                                    loadimg.BeginInit();
                                                    loadimg.StreamSource = new System.IO.MemoryStream(e.Result);
                                                    loadimg.EndInit();
                                                    QrSource = loadimg;

                                                    QrSourceUrl = src;
                                                }
                                                catch (Exception err) {
                                                    Serilog.Log.Logger.Error(err, MethodBase.GetCurrentMethod().Name);
                                                }
                                            };

                                            wc.DownloadDataAsync(new Uri("https://open.weixin.qq.com" + src));
                                        }
                                        catch (Exception ex) {
                                            Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
                                        }
                                    }
                                }
                                // The scan and cancel panels are hidden with an inline
                                // display:none style. When a panel's style lacks it in all three
                                // spacings checked, the panel is visible and the status text
                                // follows; for example, "display: block" on the scan panel shows
                                // the scan-success text.
                                var wx_after_scan = doc.GetElementbyId("wx_after_scan");
                                var wx_after_scan_display = wx_after_scan.Attributes["style"].Value;
                                if (wx_after_scan_display != null && !wx_after_scan_display.ContainsEx("display:none", StringComparison.OrdinalIgnoreCase)
                                    && !wx_after_scan_display.ContainsEx("display: none", StringComparison.OrdinalIgnoreCase)
                                    && !wx_after_scan_display.ContainsEx("display : none", StringComparison.OrdinalIgnoreCase)) {
                                    SetInfoText("扫描成功");
                                }

                                var wx_after_cancel = doc.GetElementbyId("wx_after_cancel");
                                var wx_after_cancel_display = wx_after_cancel.Attributes["style"].Value;
                                if (wx_after_cancel_display != null && !wx_after_cancel_display.ContainsEx("display:none", StringComparison.OrdinalIgnoreCase)
                                    && !wx_after_cancel_display.ContainsEx("display: none", StringComparison.OrdinalIgnoreCase)
                                    && !wx_after_cancel_display.ContainsEx("display : none", StringComparison.OrdinalIgnoreCase)) {
                                    SetInfoText("您已取消本次登录");
                                }
                            }
                        }
                        catch {

                        }
                    }
                    else {
                        // Redirected away from WeChat: shows that login is being verified and
                        // pulls the code parameter from the URL.
                        SetInfoText("正在验证登录信息...");

                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            weburl = browser?.Url;
                            // Logs only the part before '?', so the query with the code stays out
                            // of the log.
                            Serilog.Log.Logger.Debug("check url :" + browser?.Url?.Split('?')[0]);
                        });
                        if (!string.IsNullOrWhiteSpace(weburl)) {

                            // GetQueryString extracts the code value; with no code, no check is
                            // sent and the next poll looks again.
                            var querycode = RegexHelper.GetQueryString("code", weburl);
                            if (querycode != null) {
                                NetWechatLoginCheck res = new NetWechatLoginCheck(querycode);
                                // Fire blocks while the server exchanges the code.
                                res.Fire();

                                // Any successful HTTP status ends checking, whatever the login
                                // result, so the code is exchanged once.
                                if (res.CurrentRespose.IsSuccessStatusCode) {//只要有返回就认定为连接成功

                                    CheckTokenFinish = true;

                                    // CodeType 1 means logged in: user info is refreshed, then on
                                    // the UI thread the rid is saved with empty phone and
                                    // password, the user is set and the window closes, and a
                                    // success event is logged.
                                    if (res.CodeType == 1) {

                                        ViewModelLocator.UserInfoVM.CheckUserInfoAsync(false);
                                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                            ViewModelLocator.LoginRegisterVM.SaveUserIDPW("", "", res.UserInfo.Rid);
                                            ViewModelLocator.UserInfoVM.SetUserInfo(res.UserInfo,true);
                                            WindowManagementHelper.WinClose(WindowsResources.LoginRegister, true);
                                        });
                                        OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, "微信号登录", "", true), ViewModelLocator.UserInfoVM.UserInfo);

                                    }
                                    else {
                                        // CodeType 5 means the WeChat account has no bound phone;
                                        // with returned user info the bind page opens and carries
                                        // it, otherwise a retry message is shown.
                                        if (res.CodeType == 5) {
                                            //未绑定手机号
                                            SetInfoText("未绑定手机号");

                                            if (res.UserInfo != null) {
                                                ViewModelLocator.LoginRegisterVM.SetWeChatBindUserInfo(res.UserInfo);
                                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                                    ViewModelLocator.LoginRegisterVM.JumpPage(UserInfoPageEnum.WeChatBind);
                                                });
                                            }
                                            else {
                                                SetInfoText("获取用户信息失败，请重新尝试.");
                                            }
                                        }
                                        else {
                                            // Any other CodeType shows a generic error text, with
                                            // 3 mapped to a token-failure text, and logs a failed
                                            // login event.
                                            string errinfo = "未知错误";
                                            if (res.CodeType == 3) {
                                                errinfo = "获取token失败";
                                            }

                                            SetInfoText(errinfo);
                                            OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, "微信号登录",errinfo), ViewModelLocator.UserInfoVM.UserInfo);
                                        }
                                    }
                                }
                                else {
                                    // Same error-text rules as the registration view: status 0
                                    // means no response and uses the client error message, other
                                    // non-OK statuses give the numeric and named code, then
                                    // WebExceptionStatus is checked, then the client message is
                                    // used.
                                    string errinfo = "";
                                    if (res.CurrentRespose.StatusCode != HttpStatusCode.OK) {
                                        if ((int)res.CurrentRespose.StatusCode == 0) {//无返回说明是远程服务器连接失败
                                            errinfo = $"http err " + res.CurrentRespose.ErrorMessage;
                                        }
                                        else {
                                            errinfo = $"http err code:{(int)res.CurrentRespose.StatusCode} {res.CurrentRespose.StatusCode}";
                                        }
                                    }
                                    else if (res.WebExceptionStatusCode != WebExceptionStatus.Success) {
                                        errinfo = $"network err code:{(int)res.WebExceptionStatusCode} {res.WebExceptionStatusCode}";
                                    }
                                    else {
                                        errinfo = res.CurrentRespose.ErrorMessage;
                                    }
                                    ShowMsg(errinfo);

                                    Serilog.Log.Logger.Error(errinfo);
                                    OPLogHelper.PostOpLog(new LoginOurPlayEvent(false, "微信号登录", errinfo), ViewModelLocator.UserInfoVM.UserInfo);
                                }

                            }
                        }
                    }
                });
            }
            catch (Exception ex) {
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
            // Re-arms the one-shot poll; after Dispose the field is null, so the null-conditional
            // call does nothing.
            if (!Is_Dispose || !CheckTokenFinish) {

                QrInfoTimer?.Start();
            }

        }
        /// <summary>
        /// Shows a 1.5-second toast on the login/register window and can be called from any thread.
        /// </summary>
        private void ShowMsg(string msg) {
            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                Toast.Show(msg, WindowManagementHelper.GetWin<LoginRegisterWindow>(WindowsResources.LoginRegister), 1500);
            });
        }
        /// <summary>
        /// Posts the status text to the UI thread, so timer threads can call it.
        /// </summary>
        private void SetInfoText(string str) {

            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                InfoText = str;
            });
        }
        /// <summary>
        /// Runs once on a pool thread. With code 1 and a non-empty URL it loads the QR page on the
        /// UI thread and returns; otherwise it sets a close-and-retry status, builds the error text
        /// by the same rules as the check, then toasts and logs it. Exceptions are swallowed.
        /// </summary>
        private void WeChatLoginTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            try {
                NetGetWechatQR op = new NetGetWechatQR();
                op.Fire();
                if (op.CurrentRespose?.IsSuccessful ?? false) {
                    if (op.OPRes?.Code == 1) {
                        WeChatUrl = op.QRUrl;

                        // An empty URL is only logged as a warning, and the status text is left
                        // unchanged.
                        if (string.IsNullOrEmpty(WeChatUrl)) {
                            Serilog.Log.Logger.Warning("wechat get qr url is null");
                            return;
                        }
                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            try {
                                browser.LoadUri(WeChatUrl);
                            }
                            catch (Exception ex) {
                                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
                            }
                        });
                        return;
                    }
                }
                SetInfoText("接口或网络异常请关闭重试");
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

            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Marks the view model disposed, disables and disposes both timers, then drops them along
        /// with the QR URL and image. Any errors are ignored.
        /// </summary>
        public void Dispose() {
            try {
                Is_Dispose = true;
                if (WeChatLoginTimer != null) {
                    if (WeChatLoginTimer.Enabled) {
                        WeChatLoginTimer.Enabled = false;
                    }

                    WeChatLoginTimer?.Dispose();
                }
                if (QrInfoTimer != null) {
                    if (QrInfoTimer.Enabled) {
                        QrInfoTimer.Enabled = false;
                    }

                    QrInfoTimer?.Dispose();

                }
                WeChatLoginTimer = null;
                QrInfoTimer = null;
                WeChatUrl = string.Empty;
                QrSource = null;
            }
            catch (Exception) {
            }
        }
        #endregion+

    }
}
