using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using welrario.Model;
using welrario.UI.CustomControl;
using welrario.UI.UIExtsion;

using Serilog;

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using static welrario.UI.Command.CustomCommands;

namespace welrario.MVVM;


/// <summary>
/// Description: ViewModel for user invitation code list
/// Manages user invitation codes, including listing available codes, copying codes
/// to clipboard, and handling invitation code operations. Provides interface for
/// users to share invitation codes with friends.
/// </summary>
public class UserInvitationCodeListViewModel : ObservableObject
{
    /// <summary>
    /// Private storage for list of user invitation codes
    /// </summary>
    private ConcurrentObservableCollection<CdkeyInfo> _CodeList = new ConcurrentObservableCollection<CdkeyInfo>();

    /// <summary>
    /// Private storage for different types of invitation code messages
    /// </summary>
    private string _Msg;

    /// <summary>
    /// Private storage for loading state
    /// </summary>
    private bool _Loading;

    public UserInvitationCodeListViewModel()
    {
        {
            CopyCurrentCodeCommand = new RelayCommand<object>(CopyCurrentCode);

            WinCloseCommand = new RelayCommand(WinClosed);
            // Init is bound to the loaded command, so the codes reload every time the window
            // loads.
            WinLoadedCommand = new RelayCommand(Init);
        }
    }

    /// <summary>
    /// Handles window closed event
    /// </summary>
    private void WinClosed()
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            WindowManagementHelper.WinClose(WindowsResources.InvitationCodeWin);
        });
    }

    /// <summary>
    /// Shows message to user using toast notification
    /// </summary>
    /// <param name="msg">Message text to display</param>
    private void ShowMsg(string msg)
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            Toast.Show(msg, WindowManagementHelper.GetWin<OPWIN.InvitationCodeWindow>(WindowsResources.InvitationCodeWin));
        });
    }

    /// <summary>
    /// Initializes the view model and loads invitation codes from server
    /// </summary>
    private async void Init()
    {
        Loading = true;
        // The blocking request runs on the thread pool. After the await, the rest resumes on the
        // captured context.
        var task = Task.Run(() =>
        {
            var code_list_api = new NetGetUserCodeList();
            code_list_api.Fire();

            return code_list_api;
        });

        await task;
        var res = task.Result;

        if (res.CurrentRespose.IsSuccessful)
        {
            // Any code other than 1 counts as a failure, and the code is logged.
            if (res.OPRes.Code != 1)
            {
                ShowMsg("获取邀请码异常");
                Log.Logger.Error($"get invitationcode err->{res.OPRes.Code}");
            }
            else
            {
                // A missing or empty unused list shows a message and leaves the previous CodeList
                // in place.
                if (res.CodeListRes?.UnUsedList?.Any() == true)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        var cl = new ConcurrentObservableCollection<CdkeyInfo>(res.CodeListRes.UnUsedList);
                        foreach (var item in cl)
                        {
                            // A code is disabled when its CdKey also appears in HasUsedList; a
                            // null used list leaves every code enabled. Example: unused A and B
                            // with used B gives A enabled and B disabled.
                            item.Enabled = res.CodeListRes.HasUsedList?.Exists(x => x.CdKey == item.CdKey) != true;
                        }

                        // A new collection is assigned so bindings get one property change instead
                        // of one change per item.
                        CodeList = new ConcurrentObservableCollection<CdkeyInfo>(cl); 
                    });
                }
                else
                {
                    ShowMsg("邀请码列表为空");
                }

                // RuleDesc is set even when the list is empty.
                Msg = res.CodeListRes?.RuleDesc;
            }
        }
        else
        {
            var errmsg = "";
            if (res.CurrentRespose.StatusCode != System.Net.HttpStatusCode.OK)
            {
                // Status 0 means no HTTP response was received, so the transport error message is
                // used instead.
                if ((int)res.CurrentRespose.StatusCode == 0)
                {
                    errmsg = "http err " + res.CurrentRespose.ErrorMessage;
                }
                else
                {
                    errmsg = $"http err code:{(int)res.CurrentRespose.StatusCode} {res.CurrentRespose.StatusCode}";
                }
            }
            else if (res.WebExceptionStatusCode != System.Net.WebExceptionStatus.Success)
            {
                errmsg = $"network err code:{(int)res.WebExceptionStatusCode} {res.WebExceptionStatusCode}";
            }
            else
            {
                errmsg = res.CurrentRespose.ErrorMessage;
            }

            ShowMsg(errmsg);
            Log.Logger.Information(errmsg);
        }

        Loading = false;
    }

    /// <summary>
    /// Collection of user's invitation codes
    /// </summary>
    public ConcurrentObservableCollection<CdkeyInfo> CodeList
    { 
        get => _CodeList;
        set => SetProperty(ref _CodeList, value); 
    }

    /// <summary>
    /// Message text (rules description or other notifications)
    /// </summary>
    public string Msg
    { 
        get => _Msg;
        set => SetProperty(ref _Msg, value);
    }

    /// <summary>
    /// Window close command
    /// </summary>
    public System.Windows.Input.ICommand WinCloseCommand { get; set; }

    /// <summary>
    /// Window loaded command
    /// </summary>
    public System.Windows.Input.ICommand WinLoadedCommand { get; set; }

    /// <summary>
    /// Loading state indicating whether data is being loaded
    /// </summary>
    public bool Loading { get => _Loading; set => SetProperty(ref _Loading, value); }

    /// <summary>
    /// Copies an invitation code to clipboard with social sharing message
    /// </summary>
    /// <param name="code">The invitation code to copy</param>
    private void CopyCurrentCode(object code)
    {
        var item = code as CdkeyInfo;
        // The clipboard can be held by another process, so the copy is tried up to 10 times, 10 ms
        // apart (about 100 ms). If every attempt fails, no message is shown.
        for (var i = 0; i < 10; i++)
        {
            try
            {
                Clipboard.SetDataObject(
                "亲爱的小伙伴，给你一个DradevoPC版限量激活码，激活码为：" + item.CdKey +
                "，客户端下载地址：https://www.dradevo.example");
                ShowMsg("复制成功快去分享给小伙伴吧！");
                return;
            }
            catch
            {
                Thread.Sleep(10);
            }
        }
    }
}
