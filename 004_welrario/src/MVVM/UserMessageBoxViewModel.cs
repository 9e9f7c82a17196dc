/*
 * Backs the user message window: it fetches messages, merges them with messages stored for the
 * logged-in account, and tracks whether any are newer than the last ID the user saw. Init starts a
 * timer once, and that timer fetches through GetMsg only while the window is hidden. WinLoaded and
 * RefreshMsgWin mark the window shown and fetch at once, while CloseClear marks it hidden again so
 * polling resumes. When logged in, LastMsgID carries the newest fetched ID into the next request.
 * CloseClear saves it per account and reloads it as LocalLastMsgID, the threshold that decides
 * IsNewMsg.
 */
using accelerlib;
using accelerlib.Extension;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using welrario.Model.Enum;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Input;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class UserMessageBoxViewModel : ObservableObject
    {
        /// <summary>
        /// 加载中
        /// </summary>
        private bool _IsLoading;

        /// <summary>
        /// 是否显示消息内容
        /// </summary>
        private bool _MsgContextShow;

        /// <summary>
        /// 是否显示新消息
        /// </summary>
        private bool _IsNewMsg;

        /// <summary>
        /// 当前选中显示数据
        /// </summary>
        private UserMessageInfo _CurrentSelectMsgInfo;

        /// <summary>
        /// 当前最大ID
        /// </summary>
        private string LastMsgID { get; set; } = "0";

        /// <summary>
        /// Last message ID saved for the account, loaded by GetLocalUserMsgId; GetMsg compares the
        /// newest message ID against it to set IsNewMsg.
        /// </summary>
        public string LocalLastMsgID { get; private set; } = "0";

        /// <summary>
        /// Created once by Init; later Init calls see it non-null and leave the running timer
        /// alone.
        /// </summary>
        private System.Timers.Timer MsgTimer { get; set; }

        /// <summary>
        /// True while the window is open; timer ticks skip fetching then, because opening the
        /// window already fetched.
        /// </summary>
        private bool MsgWinShow { get; set; }

        /// <summary>
        /// 加载中
        /// </summary>
        public bool IsLoading
        {
            get => _IsLoading;
            set
            {
                SetProperty(ref _IsLoading, value);
            }
        }

        /// <summary>
        /// 是否显示消息内容
        /// </summary>
        public bool MsgContextShow
        {
            get => _MsgContextShow;
            set { SetProperty(ref _MsgContextShow, value); }
        }

        /// <summary>
        /// 是否有新消息
        /// </summary>
        public bool IsNewMsg
        {
            get => _IsNewMsg;
            set
            {
                SetProperty(ref _IsNewMsg, value);
            }
        }

        /// <summary>
        /// 所有消息对象
        /// </summary>
        private ObservableCollection<UserMessageInfo> _UserMessages = new ObservableCollection<UserMessageInfo>();

        public ObservableCollection<UserMessageInfo> UserMessages
        {
            get => _UserMessages;
            set
            {
                SetProperty(ref _UserMessages, value);
            }
        }

        /// <summary>
        /// 接受消息窗口关闭
        /// </summary>
        public ICommand WinCloseCommand { get; set; }

        /// <summary>
        /// 接受消息窗口加载完成
        /// </summary>
        public ICommand WinLoadedCommand { get; set; }

        /// <summary>
        /// 当前消息跳转
        /// </summary>
        public ICommand CurrentMsgActionJumpCommand { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public ICommand MsgInitCommand { get; set; }

        /// <summary>
        /// 刷新消息窗口
        /// </summary>
        public ICommand RefreshMsgWinCommand { get; set; }

        /// <summary>
        /// 收缩消息窗口
        /// </summary>
        public ICommand FoldMsgContextCommand { get; set; }

        /// <summary>
        /// 关闭清除消息
        /// </summary>
        public ICommand CloseClearCommand { get; set; }

        /// <summary>
        /// 当前选中显示数据
        /// </summary>
        public UserMessageInfo CurrentSelectMsgInfo
        {
            get => _CurrentSelectMsgInfo;
            set
            {
                SetProperty(ref _CurrentSelectMsgInfo, value);
            }
        }

        public UserMessageBoxViewModel()
        {
            WinCloseCommand = new RelayCommand(WinClose);
            WinLoadedCommand = new RelayCommand(WinLoaded);
            CurrentMsgActionJumpCommand = new RelayCommand<object>(CurrentMsgActionJump);
            MsgInitCommand = new RelayCommand(Init);
            RefreshMsgWinCommand = new RelayCommand(RefreshMsgWin);
            FoldMsgContextCommand = new RelayCommand(FoldMsgContext);
            CloseClearCommand = new RelayCommand(CloseClear);
        }

        private void CloseClear()
        {
            // Saving happens only when logged in because the storage key is the account's Rid.
            // Reloading LocalLastMsgID right after makes the saved value the new threshold, so
            // messages seen in this session stop counting as new.
            if (ViewModelLocator.UserInfoVM.LoginState == LoginStatus.Login)
            {
                // 本地保存最大的ID
                OPNetGlobalSetting.SetCurrentLastMsgID(ViewModelLocator.UserInfoVM.UserInfo.Rid!.ToString(), LastMsgID);
                GetLocalUserMsgId();
            }
            // Clearing this lets the timer poll again on its next tick.
            MsgWinShow = false;
            FoldMsgContext();
            IsNewMsg = false;
        }

        /// <summary>
        /// 获取当前账户对应的最大消息ID
        /// </summary>
        public void GetLocalUserMsgId()
        {
            // Needs UserInfo with a Rid; CloseClear calls it only in the logged-in state.
            LocalLastMsgID = OPNetGlobalSetting.GetCurrentLastMsgID(ViewModelLocator.UserInfoVM.UserInfo.Rid!.ToString());
        }

        private void WinLoaded()
        {
            // 曝光
            accelerlib.OpLog.PageViewEvent evt = new(new accelerlib.OpLog.Model.BIExposeInfo
            {
                current_page = accelerlib.OpLog.Model.BIAppPage.UserMessageWin
            });
            // Posts an exposure event for the message window before the first refresh.
            accelerlib.OpLog.OPLogHelper.PostOpLog(evt, ViewModelLocator.UserInfoVM?.UserInfo);

            // Opening the window fetches right away instead of waiting for the next timer tick.
            RefreshMsgWin();
        }

        /// <summary>
        /// 收缩消息
        /// </summary>
        private void FoldMsgContext()
        {
            MsgContextShow = false;
        }

        /// <summary>
        /// 刷新消息窗口
        /// </summary>
        private void RefreshMsgWin()
        {
            // Marking the window shown first keeps later timer ticks from fetching while it is
            // open.
            MsgWinShow = true;

            // 清理是否处理新消息显示心跳
            IsNewMsg = false;

            // 每次进入收缩消息框
            FoldMsgContext();

            GetMsg();
        }

        private void Init()
        {
            // A designer-created instance returns here, so it starts no timer and sends no
            // requests.
            if (DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                // 跳过数据请求
                return;
            }
            if (MsgTimer == null)
            {
                MsgTimer = new System.Timers.Timer();
                // A 1 ms first interval makes the first fetch happen almost at once. The first
                // tick then widens the interval to 2 * 60 * 1000 = 120000 ms, two minutes, for
                // every later tick.
                MsgTimer.Interval = 1;
                MsgTimer.AutoReset = true;

                MsgTimer.Elapsed += (o, s) =>
                {
                    if (MsgTimer.Interval == 1)
                    {
                        MsgTimer.Interval = 2 * 60 * 1000;
                    }
                    // Ticks while the window is open do nothing; the window's own refresh covers
                    // that time.
                    if (!MsgWinShow)
                    {
                        GetMsg();
                    }
                };
                MsgTimer.Start();
            }
        }

        private void CurrentMsgActionJump(object type)
        {
            // The as cast yields null when the remark data is missing or of another type, so later
            // uses of it are null-conditional.
            RemarkNotify remarkNotify = CurrentSelectMsgInfo?.GetRemarkData() as RemarkNotify;

            // This guard also covers a null CurrentSelectMsgInfo: both sides are then null, so the
            // method returns before the else branch dereferences it.
            if ((CurrentSelectMsgInfo?.ActionUrl).IsNullOrWhiteSpace() && (remarkNotify?.Detail).IsNullOrWhiteSpace())
            {
                Log.Logger.Warning("current msg action url and detail context is null");
                return;
            }

            // 如果检测到打开消息详情
            if (type?.ToString() == "detail")
            {
                // With the "detail" argument only DetailActionUrl is opened; if it is blank,
                // nothing happens.
                if (!(remarkNotify?.DetailActionUrl).IsNullOrWhiteSpace())
                {
                    // URLs rejected by RegexHelper.IsUrl are logged and not launched.
                    if (!RegexHelper.IsUrl(remarkNotify.DetailActionUrl))
                    {
                        Log.Logger.Warning("current detail url is invalid ->" + remarkNotify.DetailActionUrl);
                        return;
                    }

                    // ArgumentList hands the URL to explorer.exe as a single argument.
                    Process.Start(new ProcessStartInfo("explorer.exe") { ArgumentList = { remarkNotify.DetailActionUrl } });
                    return;
                }
            }
            // 如果检测到打开消息内容
            else
            {
                // ActionUrl wins over Detail: the inline detail text is shown only when there is
                // no ActionUrl.
                if (!CurrentSelectMsgInfo.ActionUrl.IsNullOrWhiteSpace())
                {
                    if (!RegexHelper.IsUrl(CurrentSelectMsgInfo.ActionUrl))
                    {
                        Log.Logger.Warning("current action url is invalid ->" + CurrentSelectMsgInfo.ActionUrl);
                        return;
                    }

                    Process.Start(new ProcessStartInfo("explorer.exe") { ArgumentList = { CurrentSelectMsgInfo.ActionUrl } });
                    return;
                }
                else if (!(remarkNotify?.Detail).IsNullOrWhiteSpace())
                {
                    MsgContextShow = true;
                }
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void WinClose()
        {
            // 调用窗口管理类完成窗口关闭
            accelerlib.WindowManagementHelper.WinClose(WindowsResources.UserMessageWin, true);
        }

        /// <summary>
        /// 清理消息
        /// </summary>
        public void ClearMsg()
        {
            // The list and selection are cleared on the instance held by ViewModelLocator, while
            // LastMsgID is reset on this instance, so the next request is built with "0" again as
            // on first load.
            ViewModelLocator.UserMsgBoxVM.UserMessages?.Clear();
            ViewModelLocator.UserMsgBoxVM.CurrentSelectMsgInfo = null;
            LastMsgID = "0";
        }

        /// <summary>
        /// 获取消息
        /// </summary>
        private async void GetMsg()
        {
            // Declared async void, so the timer and RefreshMsgWin do not wait for it; IsLoading
            // marks the fetch in progress for the view.
            IsLoading = true;

            // 拉取数据
            Task<NetUserMessageList> task = Task.Factory.StartNew(() =>
            {
                // The request is built from LastMsgID and fired on a worker thread, so the
                // synchronous Fire call does not block the caller.
                NetUserMessageList request = new(LastMsgID);
                request.Fire();
                return request;
            });
            await task;

            // 数据转换
            NetUserMessageList req = task.Result;
            System.Collections.Generic.List<UserMessageInfo> mergedMsgs = [];
            var fetchedMsgs = req.Megs?.userMessages;
            // Merge order is the current list, then server results, then locally stored messages;
            // the de-duplication by ID below runs on this combined list.
            mergedMsgs.AddRange(UserMessages.ToList());

            if (req.CurrentRespose?.IsSuccessful ?? false)
            {
                // Server results count only when the call succeeded and returned at least one
                // message; they are then appended to the current list. Otherwise the current
                // list stays as it is (with the local messages when logged in).
                if (req.Megs is not null && req.Megs.userMessages?.Any() == true)
                {
                    mergedMsgs.AddRange(fetchedMsgs!);
                }
            }

            if (ViewModelLocator.UserInfoVM.LoginState == LoginStatus.Login)
            {
                // 如果本地保存的消息存在 则一起处理
                var localMsgs = OPNetGlobalSetting.GetCurrentUserLocalMsgs(ViewModelLocator.UserInfoVM.UserInfo.Rid!.ToString());
                mergedMsgs.AddRange(localMsgs!);

                // Messages whose UserTarget.Rid is above zero are stored for this account whenever
                // the response carries any, independent of the success check above.
                if (fetchedMsgs != null)
                {
                    var anyForUser = fetchedMsgs.Any(x => x.UserTarget.Rid > 0);
                    if (anyForUser)
                    {
                        OPNetGlobalSetting.SetCurrentUserLocalMsgs(ViewModelLocator.UserInfoVM.UserInfo.Rid!.ToString(), fetchedMsgs.FindAll(x => x.UserTarget.Rid > 0));
                    }
                }
            }

            // 去重
            mergedMsgs = mergedMsgs.Distinct(x => x.ID).ToList();

            // 数据处理 处理完成后是新数据返回最新消息
            UserMessages = new(mergedMsgs.OrderByDescending(x => int.Parse(x.ID)).ToList());

            if (ViewModelLocator.UserInfoVM.LoginState == LoginStatus.Login)
            {
                // IDs must parse as int for the sort above and this check. Example: merged IDs
                // "7", "30", "12" sort to 30, 12, 7; with LocalLastMsgID "25", 30 > 25 sets
                // IsNewMsg. Nothing here sets it back to false; RefreshMsgWin and CloseClear do.
                if (UserMessages?.Any() == true && int.Parse(UserMessages.FirstOrDefault().ID) > int.Parse(LocalLastMsgID))
                {
                    IsNewMsg = true;
                }
            }

            // 取最大值
            if (ViewModelLocator.UserInfoVM.LoginState == LoginStatus.Login)
            {
                if (UserMessages?.Any() == true)
                {
                    // The newest ID becomes the argument of the next request, and CloseClear saves
                    // it as the account's seen threshold.
                    LastMsgID = UserMessages.FirstOrDefault()?.ID;
                }
            }

            // 如果获取了会话数据 则显示最大ID会话数据
            if (UserMessages?.Any() == true)
            {
                // Selects the newest message; when the list is empty, the previous selection
                // stays.
                CurrentSelectMsgInfo = UserMessages.FirstOrDefault();
            }
            IsLoading = false;
        }
    }
}
