/*
 * Drives a message dialog whose text, sizes, colours, captions and QR image source are bindable
 * properties. ShowMsgWinAsync loads these values, resets the previous answer, and may return a
 * remembered answer without showing anything. Otherwise it awaits the MessageWindow through
 * WindowManagementHelper with this object as its model, and afterwards can store the user's
 * choice. The two button commands set Result, run the caller's callback, queue the window close on
 * the UI thread and signal a wait handle. MsgWinViewModel is a simpler variant: its buttons close
 * the window directly, and when the window loads it can post an exposure log event.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using welrario.MVVM.Model.Enum;
using welrario.OPWIN;
using welrario.UI.CustomControl;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace welrario.MVVM
{
    public class MsgBoxViewModel : ObservableObject
    {
        private string _Message; // 消息内容
        public string Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        private string _SCMessage; // 副信息内容
        public string SCMessage
        {
            get => _SCMessage;
            set => SetProperty(ref _SCMessage, value);
        }

        private int _MsgSize = 20;// 消息内容文字大小
        public int MsgSize
        {
            get => _MsgSize;
            set => SetProperty(ref _MsgSize, value);
        }

        private int _SCMsgSize = 16;// 副信息文字大小
        public int SCMsgSize
        {
            get => _SCMsgSize;
            set => SetProperty(ref _SCMsgSize, value);
        }

        private string _MsgColor = "#ffffff"; // 消息字体颜色
        public string MsgColor
        {
            get => _MsgColor;
            set => SetProperty(ref _MsgColor, value);
        }

        private string _SCMsgColor = "#ffffff"; // 副信息字体颜色
        public string SCMsgColor
        {
            get => _SCMsgColor;
            set => SetProperty(ref _SCMsgColor, value);
        }

        private bool _IsCancel;
        public bool IsCancel
        {
            get => _IsCancel;
            set => SetProperty(ref _IsCancel, value);
        }

        private string _MsgTitle = "提示";
        public string MsgTitle
        {
            get => _MsgTitle;
            set => SetProperty(ref _MsgTitle, value);
        }

        private string _OKTitle = "确定";
        public string OKTitle
        {
            get => _OKTitle;
            set => SetProperty(ref _OKTitle, value);
        }

        private string _CancelTitle = "取消";
        public string CancelTitle
        {
            get => _CancelTitle;
            set => SetProperty(ref _CancelTitle, value);
        }

        private string? _EWMSource;                         // 二维码地址
        public string? EWMSource
        {
            get => _EWMSource;
            set => SetProperty(ref _EWMSource, value);
        }

        private bool _NoPrompt;                             // 不再提示
        public bool NoPrompt
        {
            get => _NoPrompt;
            set => SetProperty(ref _NoPrompt, value);
        }

        private Visibility _NoPromptVisibility = Visibility.Collapsed; // 是否显示不再提示
        public Visibility NoPromptVisibility
        {
            get
            {
                return _NoPromptVisibility;
            }
            set
            {
                SetProperty(ref _NoPromptVisibility, value);
            }
        }

        /// <summary>
        /// Starts as Cancel and is reset to Cancel on each ShowMsgWinAsync call, and only
        /// ButtonClick sets OK, so any other way of closing the window reports Cancel.
        /// </summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.Cancel;
        public Action? SubAction { get; set; }
        public Action? CancelAction { get; set; }

        public RelayCommand<object> ButtonCommand { get; set; }

        public RelayCommand<object> CancelButtonCommand { get; set; }

        public RelayCommand LoadedWinCommand { get; set; }

        /// <summary>
        /// Auto-reset event that both button handlers signal after queueing the close; each Set
        /// releases a single waiter and then resets itself.
        /// </summary>
        EventWaitHandle? MsgHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        public MsgBoxViewModel()
        {
            ButtonCommand = new RelayCommand<object>(ButtonClick);
            CancelButtonCommand = new RelayCommand<object>(CancelButton);
        }

        /// <summary>
        /// The command parameter is expected to be the MessageWindow. Result is set before
        /// SubAction runs, and SubAction runs synchronously while the window is still open. The
        /// close is queued through CheckBeginInvokeOnUI so this works from any thread.
        /// </summary>
        private void ButtonClick(object win)
        {
            Result = MessageBoxResult.OK;
            if (SubAction != null)
            {
                SubAction();
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                (win as MessageWindow).Close();
            });
            MsgHandle.Set();
        }

        /// <summary>
        /// Mirrors ButtonClick for the cancel path: Result becomes Cancel, CancelAction runs if
        /// set, then the window close is queued and the handle is signalled.
        /// </summary>
        private void CancelButton(object win)
        {
            Result = MessageBoxResult.Cancel;
            if (CancelAction != null)
            {
                CancelAction?.Invoke();
            }
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                (win as MessageWindow).Close();
            });
            MsgHandle.Set();
        }

        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="boxMsgType">tip: 可以不再提示的消息接口需要指定对应的类型；不再提示的数据会被记录下来，类型为int，值为1：表示取消，值为2：表示确认</param>
        public async Task<MessageBoxResult> ShowMsgWinAsync(string msg,
                                                            string sc_msg = "",
                                                            string msgTitle = "提示",
                                                            bool isCancel = false,
                                                            string okTitle = "确定",
                                                            string cancelTitle = "取消",
                                                            Action? subAction = null,
                                                            Action? canelAction = null,
                                                            int msg_size = 20,
                                                            int sc_msg_size = 16,
                                                            string msg_color = "#ffffff",
                                                            string sc_msg_color = "#ffffff",
                                                            string? ewmSource = "",
                                                            MsgBoxMsgType boxMsgType = MsgBoxMsgType.none)
        {
            MsgTitle = msgTitle;
            Message = msg;
            IsCancel = isCancel;
            OKTitle = okTitle;
            CancelTitle = cancelTitle;
            SubAction = subAction;
            CancelAction = canelAction;
            SCMessage = sc_msg;
            MsgColor = msg_color;
            SCMsgColor = sc_msg_color;
            MsgSize = msg_size;
            SCMsgSize = sc_msg_size;
            // The parameter defaults to an empty string, so EWMSource is only null when a caller
            // passes null explicitly.
            EWMSource = ewmSource;
            // An earlier message's answer and checkbox are not carried into this one.
            Result = MessageBoxResult.Cancel;
            NoPrompt = false;
            NoPromptVisibility = Visibility.Collapsed;
            // 处理不再提示逻辑
            if (boxMsgType != MsgBoxMsgType.none)
            {
                // The stored value is read with the enum's description as its key and defaults to
                // 0, meaning nothing is stored. Any positive value ends the call here: 2 returns
                // OK, and 1 or any other positive value returns Cancel. For example, a stored 2
                // returns OK without showing the window.
                var noPromptState = OPNetGlobalSetting.MK.GetInt32OrDefault(boxMsgType.GetDescription(), 0);
                if (noPromptState > 0)
                {
                    return noPromptState == 2 ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                }
                // The checkbox is shown only for typed messages that have no stored answer yet.
                NoPromptVisibility = Visibility.Visible;
            }
            // Awaits the dialog with this object as its model, so Result and NoPrompt below hold
            // what the user clicked and ticked.
            await WindowManagementHelper.MessageBoxAsyn<MessageWindow>(WindowsResources.MsgWin, this);

            // The answer is stored only when the user ticked the checkbox: 2 for OK and 1 for
            // anything else. For example, ticking the box and pressing cancel stores 1, so the
            // next call with that type returns Cancel at once.
            if (boxMsgType != MsgBoxMsgType.none && NoPrompt)
            {
                OPNetGlobalSetting.MK.TrySet(boxMsgType.GetDescription(), Result == MessageBoxResult.OK ? 2 : 1);
            }
            return Result;
        }
    }

    /// <summary>
    /// Model for a confirm dialog driven synchronously by the caller, who creates a fresh instance
    /// per use and reads Result once the window is closed. Result stays Cancel unless the OK button
    /// is pressed.
    /// </summary>
    public class MsgWinViewModel : ObservableObject
    {
        public MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;

        private string _Message; // 消息内容
        public string Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        private bool _IsCancel;
        public bool IsCancel
        {
            get => _IsCancel;
            set => SetProperty(ref _IsCancel, value);
        }

        private string _OKTitle = "确定";
        public string OKTitle
        {
            get => _OKTitle;
            set => SetProperty(ref _OKTitle, value);
        }

        private string _CancelTitle = "取消";
        public string CancelTitle
        {
            get => _CancelTitle;
            set => SetProperty(ref _CancelTitle, value);
        }

        private Visibility _NoPromptVisibility = Visibility.Collapsed; // 是否显示不再提示
        public Visibility NoPromptVisibility
        {
            get
            {
                return _NoPromptVisibility;
            }
            set
            {
                SetProperty(ref _NoPromptVisibility, value);
            }
        }

        public Action SubAction { get; set; }
        /// <summary>
        /// Chooses which exposure event LoadedWin posts. The default value, none, posts nothing.
        /// </summary>
        public BIShowWindowType BIWinType { get; set; }

        public RelayCommand<object> ButtonCommand { get; set; }

        public RelayCommand<object> CancelButtonCommand { get; set; }

        public RelayCommand LoadedWinCommand { get; set; }

        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public MsgWinViewModel()
        {
            ButtonCommand = new RelayCommand<object>(ButtonClick);
            CancelButtonCommand = new RelayCommand<object>(CancelButton);
            LoadedWinCommand = new RelayCommand(LoadedWin);
        }

        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        private void LoadedWin()
        {
            // Each of the three handled types posts a DialogShowEvent with the index page and the
            // image dialog type. The current user info is passed and may be null. Other types fall
            // through to the default case and log nothing.
            if (BIWinType == BIShowWindowType.none) return;

            switch (BIWinType)
            {
                case BIShowWindowType.thirdlogin://登录 账号注册账号已注册弹窗
                    accelerlib.OpLog.OPLogHelper.PostOpLog(new DialogShowEvent(new accelerlib.OpLog.Model.BIDialogExposeInfo(BIAppPage.index, BIShowWindowType.thirdlogin, accelerlib.OpLog.Model.BIDialogType.image)), ViewModelLocator.UserInfoVM?.UserInfo);
                    break;
                case BIShowWindowType.pwdacceleratednoopen://账号快速注册密码已修改弹框
                    accelerlib.OpLog.OPLogHelper.PostOpLog(new DialogShowEvent(new accelerlib.OpLog.Model.BIDialogExposeInfo(BIAppPage.index, BIShowWindowType.pwdacceleratednoopen, accelerlib.OpLog.Model.BIDialogType.image)), ViewModelLocator.UserInfoVM?.UserInfo);
                    break;
                case BIShowWindowType.logincode://推广码弹窗
                    accelerlib.OpLog.OPLogHelper.PostOpLog(new DialogShowEvent(new accelerlib.OpLog.Model.BIDialogExposeInfo(BIAppPage.index, BIShowWindowType.logincode, accelerlib.OpLog.Model.BIDialogType.image)), ViewModelLocator.UserInfoVM?.UserInfo);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// SubAction runs before Result becomes OK. The window is closed directly rather than
        /// through the dispatcher, so the command must run on the window's thread.
        /// </summary>
        private void ButtonClick(object win)
        {
            if (SubAction != null)
            {
                SubAction();
            }
            Result = MessageBoxResult.OK;
            (win as MessageWindow).Close();
        }

        /// <summary>
        /// Unlike ButtonClick, no callback runs on cancel.
        /// </summary>
        private void CancelButton(object win)
        {
            Result = MessageBoxResult.Cancel;
            (win as MessageWindow).Close();
        }
    }
}
