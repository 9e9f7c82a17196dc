/*
 * Submits a redeem code that the user typed and reports the outcome as a toast. CodeSub rejects a
 * blank code, then sends the request on a thread-pool task so the UI stays responsive. On a
 * successful reply with a success code it refreshes user info, toasts on the main window and
 * closes. Other outcomes are turned into a message shown on the exchange window. ShowMsg and the
 * success toast both go through the UI dispatcher because this code continues off the UI thread.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using accelerlib.Extension;
using welrario.Model;
using welrario.OPWIN;
using welrario.UI.CustomControl;
using Serilog;
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Input;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class ExchangeViewModel : ObservableObject
    {
        private string _KeyCode;

        public string KeyCode
        {
            get { return _KeyCode; }
            set { SetProperty(ref _KeyCode, value); }
        }

        public ICommand CodeSubCommand { get; set; }
        public ICommand WinCloseCommand { get; set; }


        public ExchangeViewModel()
        {
            WinCloseCommand = new RelayCommand(WinClose);
            CodeSubCommand = new RelayCommand(CodeSub);
        }

        /// <summary>
        /// Runs as an async void command, so the caller is never awaiting its result.
        /// </summary>
        private async void CodeSub()
        {
            // Blank or whitespace-only input stops here, before any network request.
            if (StringExtension.IsNullOrWhiteSpace(KeyCode))
            {
                ShowMsg("兑换码不能为空");
                return;
            }
            Task<NetSubmitCdkey> ass = Task.Run(() =>
            {
                var ns = new NetSubmitCdkey(KeyCode);
                ns.Fire();
                return ns;
            });
            await ass;
            // The task has already finished once awaited, so reading Result does not block.
            var cdkres = ass.Result;
            if (cdkres.CurrentRespose.IsSuccessful)
            {
                // A successful transport reply can still carry a business failure code, which is
                // checked separately from the HTTP outcome.
                if (cdkres.OPRes.Code != (int)ExchangeCodeType.SUCCESS)
                {
                    //兑换失败
                    if (Enum.IsDefined(typeof(ExchangeCodeType), cdkres.OPRes.Code))
                    {
                        switch ((ExchangeCodeType)cdkres.OPRes.Code)
                        {
                            case ExchangeCodeType.HASGAIN:
                                ShowMsg(ExchangeCodeType.HASGAIN.GetDescription());
                                break;
                            case ExchangeCodeType.INVAILD:
                                ShowMsg(ExchangeCodeType.INVAILD.GetDescription());
                                break;
                            case ExchangeCodeType.PARAMNULL:
                                ShowMsg(ExchangeCodeType.PARAMNULL.GetDescription());
                                break;
                            case ExchangeCodeType.TOSHORT:
                                ShowMsg(ExchangeCodeType.TOSHORT.GetDescription());
                                break;
                            case ExchangeCodeType.ASSIGN:
                                ShowMsg(ExchangeCodeType.ASSIGN.GetDescription());
                                break;
                            default: 
                                break;
                        }
                        
                    }
                    else {
                        ShowMsg("未知异常");
                    }
                }
                else
                {
                    //兑换成功 刷新信息
                    await Task.Run(() => {
                        // The refresh runs on a thread-pool task and is awaited, so the window
                        // closes only after user info has been reloaded.
                        ViewModelLocator.UserInfoVM.CheckUserInfo(false);
                    });

                    DispatcherHelper.CheckBeginInvokeOnUI(() => {
                        Toast.Show("兑换成功！", WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain));
                    });
                    WinClose();
                }
            }
            else {
                string errormsg = "";
                if (cdkres.CurrentRespose.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // A status of 0 means no HTTP status was received, so the library's error text
                    // is shown instead of a code.
                    if (cdkres.CurrentRespose.StatusCode == 0)
                    {
                        errormsg = "http err " + cdkres.CurrentRespose.ErrorMessage;
                    }
                    else
                    {
                        // Example: a 404 reply gives "http err code:404 NotFound".
                        errormsg = $"http err code:{(int)cdkres.CurrentRespose.StatusCode} {cdkres.CurrentRespose.StatusCode}";
                    }
                }
                else if (cdkres.WebExceptionStatusCode != System.Net.WebExceptionStatus.Success)
                {
                    errormsg = $"network err code:{(int)cdkres.WebExceptionStatusCode} {cdkres.WebExceptionStatusCode}";
                }
                else
                {
                    // Falls back to the response's own error text when neither the status nor the
                    // network check explains the failure.
                    errormsg = cdkres.CurrentRespose.ErrorMessage;
                }
                ShowMsg(errormsg);
                Log.Logger.Information(errormsg);
            }
        }

        private void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                // The toast goes on the exchange window, unlike the success toast, which goes on
                // the main window.
                Toast.Show(msg, WindowManagementHelper.GetWin<ExchangeWindow>(WindowsResources.ExchangeWin));
            });
        }

        private void WinClose()
        {
            Log.Logger.Information("exchange win close");
            WindowManagementHelper.WinClose(WindowsResources.ExchangeWin);
        }

    }
}
