/*
 * Backs the window where a user picks an area, an acceleration mode and a server line for one game
 * before starting acceleration. Loading the window fetches the game's details and areas, then
 * fetches that area's lines, pings them in parallel and lists them with their delays. Every
 * network call runs on a worker task, and its result goes back to the UI thread through
 * DispatcherHelper. The selected area index, the selected mode and the per-game history of the
 * last line used all feed the request and the default selection. The accelerate command hands the
 * selection to the shared acceleration service and records each outcome through OPLogHelper.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using accelerlib;
using accelerlib.Extension;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using accelerlib.OPRespose.Model;
using welrario.Extension;
using welrario.Model;
using welrario.Model.Enum;
using welrario.OPWIN;
using welrario.UI.Converter;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class GameNodeViewModel : ObservableObject
    {
        /// <summary>
        /// Protocol used to ping lines, starting as ICMP. GetLocalNode switches it to TCP after a
        /// check finds the network reachable but ICMP not answered.
        /// </summary>
        public PingProtocol CurrentProtocol { get; set; } = PingProtocol.ICMP;
        /// <summary>
        /// 节点数据
        /// </summary>
        private ObservableCollection<GameNodeInfo> _GameNodeSource = new ObservableCollection<GameNodeInfo>();

        public ObservableCollection<GameNodeInfo> GameNodeSource
        {
            get { return _GameNodeSource; }
            set { SetProperty(ref _GameNodeSource, value); }
        }

        /// <summary>
        /// 区域数据
        /// </summary>
        private ObservableCollection<OPGameAreaInfo> _GameNodeAreas = new ObservableCollection<OPGameAreaInfo>();

        public ObservableCollection<OPGameAreaInfo> GameNodeAreas
        {
            get { return _GameNodeAreas; }
            set { SetProperty(ref _GameNodeAreas, value); }
        }

        /// <summary>
        /// 线路信息
        /// </summary>
        private ObservableCollection<LocalGameNode> _NodeListSource = new ObservableCollection<LocalGameNode>();

        /// <summary>
        /// Lines shown for the selected area, each carrying its measured delay and flags. GetNode
        /// swaps in a new collection instead of clearing this one, so bindings see one change per
        /// refresh.
        /// </summary>
        public ObservableCollection<LocalGameNode> NodeListSource
        {
            get { return _NodeListSource; }
            set { SetProperty(ref _NodeListSource, value); }
        }

        /// <summary>
        /// Replaced by the server's full game detail in InitInfo. It must already hold at least the
        /// game ID before the window loads, because InitInfo reads that ID.
        /// </summary>
        private OPGameInfo _CurrentGameInfo;

        public OPGameInfo CurrentGameInfo
        {
            get { return _CurrentGameInfo; }
            set { SetProperty(ref _CurrentGameInfo, value); }
        }

        private LocalGameNode _CurrentGameNode;

        /// <summary>
        /// Line chosen in the list, or preselected from the running acceleration or from history.
        /// It can stay null, in which case the logs get a bare ":" target and Start receives a null
        /// node.
        /// </summary>
        public LocalGameNode CurrentGameNode
        {
            get { return _CurrentGameNode; }
            set { SetProperty(ref _CurrentGameNode, value); }
        }

        /// <summary>
        /// Index into GameNodeAreas, with -1 meaning no area chosen. RefreshNode checks the range,
        /// while GetNode's callers and CurrentGameAcc index the list with it directly.
        /// </summary>
        private int _CurrentSelectArea = -1;

        public int CurrentSelectArea
        {
            get { return _CurrentSelectArea; }
            set { SetProperty(ref _CurrentSelectArea, value); }
        }

        /// <summary>
        /// 加速模式数据
        /// </summary>
        private ObservableCollection<AccModeEntity> _AccModeEntities = new ObservableCollection<AccModeEntity>();

        public ObservableCollection<AccModeEntity> AccModeEntities
        {
            get { return _AccModeEntities; }
            set { SetProperty(ref _AccModeEntities, value); }
        }

        private AccModeEntity _CurrentAccMode;

        /// <summary>
        /// The first entry of AccModeEntities becomes selected after each detail load. GetNode does
        /// not run until this is set.
        /// </summary>
        public AccModeEntity CurrentAccMode
        {
            get { return _CurrentAccMode; }
            set { SetProperty(ref _CurrentAccMode, value); }
        }

        /// <summary>
        /// Switches the view between the area list and the node list. GetNode forces it to node,
        /// and InitInfo can set it back to area afterwards.
        /// </summary>
        private NodeSelectTabType _TabType;

        public NodeSelectTabType TabType
        {
            get { return _TabType; }
            set { SetProperty(ref _TabType, value); }
        }

        /// <summary>
        /// Message shown in the window when lines are missing, slow to answer or could not be
        /// fetched. It is set on the UI thread.
        /// </summary>
        private string _ErrMsg;

        public string ErrMsg
        {
            get { return _ErrMsg; }
            set { SetProperty(ref _ErrMsg, value); }
        }

        /// <summary>
        /// Name of the area used last time. InitInfo clears it on every load and fills it when the
        /// history matches one of several areas.
        /// </summary>
        private string _LastAccMsg;

        public string LastAccMsg
        {
            get { return _LastAccMsg; }
            set { SetProperty(ref _LastAccMsg, value); }
        }
        /// <summary>
        /// Passed through unchanged into every NodeStartChange log, so those records carry what
        /// opened the window.
        /// </summary>
        public string TriggerButton { get; set; }
        /// <summary>
        /// When true and history picks an area, InitInfo shows the area tab after starting the line
        /// fetch rather than leaving the node tab open.
        /// </summary>
        public bool IsSelectArea { get; set; }


        public ICommand WinLoadedCommand { get; set; }
        public ICommand WinCloseCommand { get; set; }
        public ICommand RefreshNodeCommand { get; set; }
        public ICommand AccModeChangedCommand { get; set; }
        public ICommand CurrentGameAccCommand { get; set; }
        public ICommand NodeTabLoadedCommand { get; set; }

        /// <summary>
        /// True while a detail or line request is in flight. NodeTabLoaded reads it to avoid
        /// starting a second fetch.
        /// </summary>
        private bool _IsLoading;

        public bool IsLoading
        {
            get { return _IsLoading; }
            set { SetProperty(ref _IsLoading, value); }
        }

        /// <summary>
        /// Binds each command to a private handler, and none of the commands has a can-execute
        /// check. The view raises WinLoadedCommand first, and that load fills the areas and modes
        /// the other commands rely on.
        /// </summary>
        public GameNodeViewModel()
        {
            WinLoadedCommand = new RelayCommand(InitInfo);
            WinCloseCommand = new RelayCommand(WinClose);
            RefreshNodeCommand = new RelayCommand(this.RefreshNode);
            AccModeChangedCommand = new RelayCommand(this.AccModeChanged);
            CurrentGameAccCommand = new RelayCommand(CurrentGameAcc);
            NodeTabLoadedCommand = new RelayCommand(NodeTabLoaded);
        }

        /// <summary>
        /// Starts acceleration for the current game with the chosen line, mode and area, then
        /// closes the window. If acceleration is already running, the user must confirm the switch
        /// first. Every path records a NodeStartChange log. A valid CurrentSelectArea is required,
        /// because GameNodeAreas is indexed with it on each path after the confirm step.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private void CurrentGameAcc()
        {
            
            // Report record passed to both Stop and Start. The action is stop when the current
            // main page is the running-acceleration page, and start otherwise.
            var acc_op = new BIGameAccImportInfo()
            {
                current_page = BusinessObjectConverters.GetBIPage(BusinessObjectConverters.GetCurrentPage()),
                action_type = (BusinessObjectConverters.GetCurrentPage() == MainPageEnum.CurrentAcc
                                       ?BIAccActionType.停止加速
                                       :BIAccActionType.开始加速).GetDescription()
            };

            // Logs the click on the game card before any state is checked, so the click is
            // recorded even if the user then cancels.
            OPLogHelper.PostOpLog(BusinessObjectConverters.GetGameCardContentClickEvent(accelerlib.OpLog.Model.BIClickType.播放游戏, CurrentGameInfo), ViewModelLocator.UserInfoVM.UserInfo);
            // A running acceleration must be stopped before a new one starts, and stopping can
            // disconnect the game, so the user is asked first.
            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
            {
                // The dialog is modal and offers Cancel. Cancel ends the method without stopping
                // or starting anything, and any other result falls through to Stop.
                if((WindowManagementHelper.MessageBox<MessageWindow>(WindowsResources.MsgWin, new MsgWinViewModel()
                {
                    IsCancel = true,
                    Message = "游戏加速中切换游戏加速可能导致当前游戏断线"
                }) as MsgWinViewModel).Result == MessageBoxResult.Cancel)
                {
                    // Acceleration may have ended while the dialog was open. This second check
                    // decides whether the log carries the current line and area or blanks.
                    if(ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                    {
                        OPLogHelper.PostOpLog(new NodeStartChange(
                                                  CurrentGameInfo.ID,
                                                  CurrentGameInfo.Name,
                                                  $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                                                  ViewModelLocator.AccServiceVM.CurrentAccArea,
                                                  $"{CurrentGameNode?.GameNodeInfo?.IP}:{CurrentGameNode?.GameNodeInfo?.Port}"
                                                  , GameNodeAreas[CurrentSelectArea].Area
                                                  , TriggerButton
                                                  , false
                                                  , "用户主动取消切换",
                                                  true ,
                                                  CurrentGameInfo != null),
                                              ViewModelLocator.UserInfoVM.UserInfo);
                    }
                    else
                    {
                        // Same cancel log with the current line and area left blank, and the
                        // isAccSwitch argument false.
                        OPLogHelper.PostOpLog(new NodeStartChange(
                                                  CurrentGameInfo.ID,
                                                  CurrentGameInfo.Name,
                                                  "",
                                                  ""
                                                  ,$"{CurrentGameNode?.GameNodeInfo?.IP}:{CurrentGameNode?.GameNodeInfo?.Port}",
                                                   GameNodeAreas[CurrentSelectArea].Area,
                                                  TriggerButton
                                                  , false
                                                  , "用户主动取消切换",
                                                  false,
                                                  CurrentGameInfo != null),
                                              ViewModelLocator.UserInfoVM.UserInfo);
                    }
                    // Nothing has been stopped on this path, so the window stays open for another
                    // choice.
                    return;
                }
                else
                {
                    // Stops the running game before Start below, using the same report record.
                    ViewModelLocator.AccServiceVM.Stop(acc_op);
                }
            }
            // Start receives the node as it stands, which may be null when no line was chosen.
            ViewModelLocator.AccServiceVM.Start(CurrentGameInfo,acc_op, CurrentGameNode?.GameNodeInfo, CurrentAccMode, GameNodeAreas[CurrentSelectArea].Area);
            // The status after Start decides whether the log includes the line and area now
            // reported by the service.
            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
            {
                OPLogHelper.PostOpLog(new NodeStartChange(
                                          CurrentGameInfo.ID,
                                          CurrentGameInfo.Name,
                                          $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                                          ViewModelLocator.AccServiceVM.CurrentAccArea
                                          ,$"{CurrentGameNode?.GameNodeInfo?.IP}:{CurrentGameNode?.GameNodeInfo?.Port}",
                                           GameNodeAreas[CurrentSelectArea].Area
                                          , TriggerButton
                                          , true
                                          , ""
                                          , true,
                                          CurrentGameInfo != null),
                                      ViewModelLocator.UserInfoVM.UserInfo);
            }
            else
            {
                // Start did not leave acceleration running, so the current line and area fields
                // are blank in this record.
                OPLogHelper.PostOpLog(new NodeStartChange(
                                          CurrentGameInfo.ID,
                                          CurrentGameInfo.Name,
                                          "",
                                          ""
                                          ,$"{CurrentGameNode?.GameNodeInfo?.IP}:{CurrentGameNode?.GameNodeInfo?.Port}",
                                          GameNodeAreas[CurrentSelectArea].Area
                                          , TriggerButton
                                          , true
                                          , ""
                                          , false,
                                          CurrentGameInfo != null),
                                      ViewModelLocator.UserInfoVM.UserInfo);
            }
            // The window closes after every path that reached Start, whatever the result.
            WinClose();
        }

        /// <summary>
        /// Shows a toast for 1500 ms over the node-select window. It is marshalled to the UI thread
        /// so worker continuations can call it.
        /// </summary>
        public void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                UI.CustomControl.Toast.Show(msg, WindowManagementHelper.GetWin<GameNodeSelectWindow>(WindowsResources.NodeSelectWin), 1500);
            });
        }

        /// <summary>
        /// The window is looked up by its resource key, so this works from any handler without
        /// holding a reference to it.
        /// </summary>
        private void WinClose()
        {
            WindowManagementHelper.WinClose(WindowsResources.NodeSelectWin, true);
        }

        /// <summary>
        /// Fetches the lines again for the selected area. It does nothing while no area is selected
        /// (-1) or the index is past the list.
        /// </summary>
        private  void RefreshNode()
        {
            if (CurrentSelectArea < GameNodeAreas.Count && CurrentSelectArea >= 0)
            {
                var area = GameNodeAreas[CurrentSelectArea];
                GetNode(area);
            }
        }

        /// <summary>
        /// A mode change only requires a new fetch, because GetLocalNode stamps the current mode
        /// onto each line it returns.
        /// </summary>
        private void AccModeChanged()
        {
            RefreshNode();
        }

        /// <summary>
        /// Fetches lines when the node tab appears with an empty list and no request pending. This
        /// covers the case where InitInfo ended without fetching, for example when several areas
        /// exist but none matches history.
        /// </summary>
        private void NodeTabLoaded()
        {
            // The null-conditional compare is false when NodeListSource is null, so a null list
            // never triggers a fetch.
            if (!IsLoading
                && NodeListSource?.Count == 0
                && TabType == NodeSelectTabType.node)
            {
                GetNode(GameNodeAreas[CurrentSelectArea]);
            }
        }
        /// <summary>
        /// Fetches the lines of one area and measures them. It marks the best and the last-used
        /// line, then picks a default selection. The request and the pings run on worker tasks, and
        /// property changes that drive the view are pushed back to the UI thread.
        /// </summary>
        public void GetNode(OPGameAreaInfo area)
        {
            // Without game details or a mode, the request cannot be built. InitInfo reloads them
            // and calls back here once they arrive.
            if (CurrentGameInfo == null || CurrentAccMode == null)
            {
                InitInfo();
                return;
            }
            TabType = NodeSelectTabType.node;
            IsLoading = true;
            // Clears the visible list right away so stale lines from another area or mode are not
            // shown while loading.
            NodeListSource = new ObservableCollection<LocalGameNode>();
            // History is read before the worker starts. Its NodeID goes into the request, and its
            // Node string is matched against the results later.
            var LocalLastNode = GetGameLastNode(CurrentGameInfo);
            Task.Factory.StartNew(() =>
            {
                // The request carries game ID, area and last node ID. Fire is synchronous, so this
                // worker blocks until the response arrives.
                var netGetGameNode = new NetGetGameNode(CurrentGameInfo.ID, area.Area, LocalLastNode?.NodeID);
                netGetGameNode.Fire();
                return netGetGameNode;

            }).ContinueWith(async rest =>
            {
                // The request path runs only when the transport succeeded. Inside it, a business
                // code of 1 means the lines were returned, and any other code is logged with the
                // server message.
                if (rest.Result.CurrentRespose?.IsSuccessful == true)
                {
                    if (rest.Result.OPRes.Code == 1)
                    {
                        // Any() == false holds only for a list that is present and empty. A null
                        // Nodes skips this branch and goes on to the probe with a null list.
                        if (rest.Result.NodesRes.Nodes?.Any() == false)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                this.ErrMsg = "该区域下暂无线路请联系客服.";
                            });
                            // isAccSwitch is true when acceleration is running, and then the
                            // current line and area are filled in. Otherwise they are blank, a
                            // pattern repeated for each failure log below.
                            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                            {
                                OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                          CurrentGameInfo.Name,
                                                                          $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                                                                          ViewModelLocator.AccServiceVM.CurrentAccArea,
                                                                          "", "", TriggerButton, false, "节点为空", isAccSwitch: true, enterFromPre: false),
                                                      ViewModelLocator.UserInfoVM.UserInfo);
                            }
                            else
                            {
                                OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                          CurrentGameInfo.Name,
                                                                          "",
                                                                          "", "", "", TriggerButton, false, "节点为空", isAccSwitch: false, enterFromPre: false),
                                                      ViewModelLocator.UserInfoVM.UserInfo);
                            }
                            // The empty-list path returns here, before the IsLoading reset shared
                            // by the other request paths below.
                            IsLoading = false;
                            return;
                        }
                        // GetLocalNode runs synchronously here and blocks this continuation for up
                        // to one second per line. FromResult only wraps the finished list.
                        var localNodeTask = Task<List<LocalGameNode>>.FromResult(GetLocalNode(rest.Result.NodesRes.Nodes, (int)CurrentAccMode.Type));
                        var nodes = await localNodeTask;
                        // Publishes the probed lines to the UI. An empty result here means every
                        // ping timed out or failed, hence the network message.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if (nodes.Count == 0)
                            {
                                this.ErrMsg = "检测节点超时请检查您的网络.";
                            }
                            NodeListSource = new ObservableCollection<LocalGameNode>(nodes);
                        });
                        if (nodes.Any())
                        {
                            // Sorts a new list by delay for the flags and selection below. The
                            // LocalGameNode objects are shared with the published list, so flags
                            // set here show in the view.
                            nodes = nodes.OrderBy(x => x.Delay).ToList();
                            // The lowest delay is marked as recommended. Clamped delays make ties
                            // common, for example two lines that both answered in more than 50 ms
                            // both read 50.
                            nodes.First().IsRecommend = true;
                            // The negated null-conditional is true only when history exists and
                            // its Node is not blank: a null history gives null, and null == true
                            // is false.
                            if (!LocalLastNode?.Node.IsNullOrWhiteSpace() == true && nodes.Any(x =>
                                    $"{x.GameNodeInfo.IP}:{x.GameNodeInfo.Port}"
                                    == LocalLastNode.Node))
                            {
                                // History stores "IP:Port", so each line's IP and Port are joined
                                // the same way before comparing.
                                var lastNode = nodes.Find(x =>
                                    $"{x.GameNodeInfo.IP}:{x.GameNodeInfo.Port}"
                                    == LocalLastNode.Node);
                                lastNode.IsLastNode = true;
                                // Moves the last-used line to the front, ahead of the recommended
                                // one, after flagging it.
                                nodes.Remove(lastNode);
                                nodes.Insert(0, lastNode);
                            }
                            // When this game is the one already running and the running line's
                            // region appears in the results, the selection follows the running
                            // line rather than history.
                            if (CurrentGameInfo.ID == ViewModelLocator.AccServiceVM.CurrentAccGame?.ID
                                && ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING
                                && nodes.Any(n =>
                                        n.GameNodeInfo.Region == ViewModelLocator.AccServiceVM.CurrentNodeInfo?.Region))
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The region may be listed without the running node's ID; the
                                    // selection then stays as it is.
                                    CurrentGameNode = nodes.FirstOrDefault(x => x.GameNodeInfo.ID == ViewModelLocator.AccServiceVM.CurrentNodeInfo?.ID) ?? CurrentGameNode;
                                });
                            }
                            else
                            {
                                // With no running acceleration to follow, history decides the
                                // selection only if the global setting is 1 or this game prefers
                                // its history line.
                                var localInfo = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentGameInfo.ID
                                    );
                                // If neither setting applies, CurrentGameNode keeps its earlier
                                // value and no line is preselected.
                                if (ViewModelLocator.AppSettingVM.AccNodeMode == 1 || localInfo.PriorityHistoryNode)
                                {
                                    if (!LocalLastNode?.Node.IsNullOrWhiteSpace() == true && nodes.Any(l =>
                                            $"{l.GameNodeInfo.IP}:{l.GameNodeInfo.Port}"
                                            == LocalLastNode?.Node))
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            CurrentGameNode = nodes.First(l =>
                                                $"{l.GameNodeInfo.IP}:{l.GameNodeInfo.Port}"
                                                == LocalLastNode?.Node);
                                        });
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Every probe failed or timed out, which is logged as a detection
                            // timeout. The UI message was already set above.
                            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                            {
                                OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                          CurrentGameInfo.Name,
                                                                          $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                                                                          ViewModelLocator.AccServiceVM.CurrentAccArea,
                                                                          "", "", TriggerButton, false, "节点检测超时", isAccSwitch: true, enterFromPre: false),
                                                      ViewModelLocator.UserInfoVM.UserInfo);
                            }
                            else
                            {
                                OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                          CurrentGameInfo.Name,
                                                                          "",
                                                                          "", "", "", TriggerButton, false, "节点检测超时", isAccSwitch: false, enterFromPre: false),
                                                      ViewModelLocator.UserInfoVM.UserInfo);
                            }
                        }
                    }
                    else
                    {
                        // The transport worked but the business code was not 1, so the server's
                        // message is recorded.
                        if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                        {
                            OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                      CurrentGameInfo.Name,
                                                                      $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                                                                      ViewModelLocator.AccServiceVM.CurrentAccArea,
                                                                      "", "", TriggerButton, false, rest.Result.OPRes?.Msg, isAccSwitch: true, enterFromPre: false),
                                                  ViewModelLocator.UserInfoVM.UserInfo);
                        }
                        else
                        {
                            OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                      CurrentGameInfo.Name,
                                                                      "",
                                                                      "", "", "", TriggerButton, false, rest.Result.OPRes?.Msg, isAccSwitch: false, enterFromPre: false),
                                                  ViewModelLocator.UserInfoVM.UserInfo);
                        }
                    }

                    // All request paths except the empty-list one reach this reset and return.
                    IsLoading = false;
                    return;
                }

                // Transport failure: loading ends and a detail message is built from the HTTP
                // status, the socket status or the error text.
                IsLoading = false;
                var msg = "";
                // A status of 0 means no HTTP response arrived, so the client's error text is
                // used. Any other status is shown as its number and name, for example "http err
                // code:404 NotFound".
                if (rest.Result.CurrentRespose.StatusCode != HttpStatusCode.OK)
                {
                    if (rest.Result.CurrentRespose.StatusCode == 0)
                    {
                        msg = $"http err {rest.Result.CurrentRespose.ErrorMessage}";
                    }
                    else
                    {
                        msg =
                            $"http err code:{(int) rest.Result.CurrentRespose.StatusCode} {rest.Result.CurrentRespose.StatusCode}";
                    }
                }
                else
                {
                    // With an OK status but a failed request, a nonzero WebExceptionStatusCode is
                    // shown as number and name. Otherwise the response's error text is used.
                    if (rest.Result.WebExceptionStatusCode != 0)
                    {
                        msg =
                            $"network err code:{(int) rest.Result.WebExceptionStatusCode} {rest.Result.WebExceptionStatusCode}";
                    }
                    else
                    {
                        msg = rest.Result.CurrentRespose.ErrorMessage;
                    }
                }

                // The window gets a generic message, while the detailed one goes to the toast and
                // the error log.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.ErrMsg = "网络或服务异常.";
                });
                ShowMsg(msg);
                Log.Logger.Error(msg);
            });
        }

        /// <summary>
        /// Pings each distinct IP once in parallel and waits up to one second per input line. Only
        /// lines whose IP answered in time are returned, in input order, each with a delay clamped
        /// to 0–50 or 51. Any exception is logged and ends with whatever lines were built before
        /// it.
        /// </summary>
        public List<LocalGameNode> GetLocalNode(List<GameNodeInfo> nodes, int mode)
        {

            List<Task<LocalGameNode>> tasks = new List<Task<LocalGameNode>>();
            // The node each task probes, by index, for logging a task still running at the cap.
            var probed = new List<GameNodeInfo>();
            var effective_localNods = new List<LocalGameNode>();
            var localNods = new List<LocalGameNode>();
            // Picks the ping protocol from a reachability check. It is not awaited, so probes
            // started before it finishes use the protocol already set (ICMP at first).
            Task.Factory.StartNew(() =>
            {
                if (NetworkHelper.CheckNetworkAvailable("www.baidu.com"))
                {
                    if (NetworkHelper.CheckIcmp("www.baidu.com"))
                    {
                        CurrentProtocol = PingProtocol.ICMP;
                    }
                    else
                    {
                        CurrentProtocol = PingProtocol.TCP;
                    }
                }
            });
            try
            {
                // Lines sharing an IP are pinged once. Their result is copied back to every line
                // with that IP in the final loop below.
                foreach (GameNodeInfo node in nodes.Distinct(x => x.IP))
                {
                    Task<LocalGameNode> task = Task.Factory.StartNew(
                        () =>
                        {
                            // Item2 of the returned pair is the delay this method uses.
                            Tuple<string, long> pinRes = new PingHelper().GetAveragePing(node.IP, "9100",node.Port.ToString(),1,0,1000, CurrentProtocol);
                            if (AppHelper.IsSuperMode)
                            {
                                Log.Logger.Debug($"ip->{node.IP}:{node.Port}  delay->{pinRes.Item2} alias-> {node.Alias} ping_protocol->{CurrentProtocol}");
                            }
                            // Delays above 50 become 50 and negative ones become 51, for example
                            // 120 → 50, -1 → 51, 30 → 30. The mode is stamped on so a mode change
                            // can refresh the list.
                            return new LocalGameNode
                            {
                                GameNodeInfo = node,
                                Delay = pinRes.Item2 > 50 ? 50 : pinRes.Item2 < 0 ? 51 : (int)pinRes.Item2,
                                AccMode = mode,
                            };
                        });
                    tasks.Add(task);
                    probed.Add(node);
                }
                Task[] taskArray = tasks.ToArray();
                // The timeout is in milliseconds and scales with the full input count, not the
                // distinct count. For example, 6 lines on 4 IPs allow 6000 ms. Tasks still running
                // after that are left to finish alone.
                Task.WaitAll(taskArray,nodes.Count * 1000);
                // Only tasks finished within the wait contribute results. Reading Result on them
                // does not block.
                foreach (Task<LocalGameNode> task in tasks)
                {
                    if (task.IsCompleted)
                    {
                        if (task.Result.Delay < 0)
                        {
                             GameNodeInfo node_ = task.Result.GameNodeInfo;
                            Log.Logger.Warning($"{node_.IP.FormatIP()}:{node_.Port} cannot connect");
                        }
                        else
                        {
                            effective_localNods.Add(task.Result);
                        }
                    }
                    else
                    {
                        // tasks and probed were filled in step, so the same index finds the line
                        // this unfinished task was pinging.
                        Log.Logger.Warning($"ping task ->{task.Id} dont completed");
                        Log.Logger.Warning($"{probed[tasks.IndexOf(task)].IP.FormatIP()}:{probed[tasks.IndexOf(task)].Port} cannot connect");
                    }
                }
                // Rebuilds the list in the server's order. A line is kept only if its IP has a
                // result, and it gets a new object with that delay.
                nodes.ForEach(x =>
                {
                    if (effective_localNods.Any(n => n.GameNodeInfo.IP == x.IP))
                    {
                        var probed_node = effective_localNods.First(d => d.GameNodeInfo.IP == x.IP);
                        localNods.Add(new LocalGameNode
                        {
                            GameNodeInfo = x,
                            AccMode = probed_node.AccMode,
                            Delay = probed_node.Delay
                        });
                    }
                });
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, MethodInfo.GetCurrentMethod().Name);
            }

            // An empty list is returned when every probe failed, timed out, or an exception came
            // before the rebuild.
            return localNods;
        }
        /// <summary>
        /// Loads the game's details on a worker task, then on the UI thread fills modes and areas
        /// and starts the line fetch when an area can be chosen. It is the window's load handler
        /// and also GetNode's fallback when details or mode are missing.
        /// </summary>
        private void InitInfo()
        {
            LastAccMsg = "";
            IsLoading = true;
            Task.Factory.StartNew(() =>
            {
                // CurrentGameInfo must already exist here. Only its ID is used to request the full
                // details.
                var GameDetailInfo = new NetGameDetail(CurrentGameInfo.ID);
                GameDetailInfo.Fire();
                return GameDetailInfo;
            }).ContinueWith(rest =>
            {
                var res = rest.Result;
                // All handling below runs on the UI thread, including the GetNode calls, which
                // start their own worker.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    IsLoading = false;
                    if (res.CurrentRespose?.IsSuccessful == true)
                    {
                        if (res.OPRes.Code == 1)
                        {
                            CurrentGameInfo = res.GameInfo;
                            // A game with ShowNode 0 gets a toast and no areas or lines. The
                            // details and modes are still stored.
                            if (CurrentGameInfo.ShowNode == 0)
                            {
                                ShowMsg("该游戏暂时不支持节点显示请直接加速游戏");
                                return;
                            }
                            // Replacing the collection and reselecting the first mode resets any
                            // mode the user chose before a reload.
                            var accModes = CurrentGameInfo.GetAccModes();
                            if (accModes != null)
                            {
                                AccModeEntities = new ObservableCollection<AccModeEntity>(accModes);
                                CurrentAccMode = AccModeEntities.FirstOrDefault();
                            }
                        }
                        else
                        {
                            // When the server's message is blank, the fixed retry text is shown
                            // instead. The same text goes into the log.
                            var msg = res?.OPRes?.Msg.IsNullOrWhiteSpace() == true
                                ? "获取游戏详情异常,请稍后重试."
                                : res?.OPRes?.Msg;
                            ShowMsg(msg);
                            // These logs read CurrentGameInfo, which on this path still holds the
                            // game object set before loading.
                            if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                            {
                                OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                          CurrentGameInfo.Name,
                                                                          $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                                                                          ViewModelLocator.AccServiceVM.CurrentAccArea,
                                                                          "", "", TriggerButton, false, msg, isAccSwitch: true, enterFromPre: false),
                                                      ViewModelLocator.UserInfoVM.UserInfo);
                            }
                            else
                            {
                                OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                          CurrentGameInfo.Name,
                                                                          "",
                                                                          "", "", "", TriggerButton, false, msg, isAccSwitch: false, enterFromPre: false),
                                                      ViewModelLocator.UserInfoVM.UserInfo);
                            }
                            return;
                        }
                    }
                    else
                    {
                        var msg_ = "";
                        // The HTTP failure message is built the same way as in GetNode.
                        if (res.CurrentRespose.StatusCode != HttpStatusCode.OK)
                        {
                            if (res.CurrentRespose.StatusCode == 0)
                            {
                                msg_ = $"http err {res.CurrentRespose.ErrorMessage}";
                            }
                            else
                            {
                                msg_ =
                                    $"http err code:{(int) res.CurrentRespose.StatusCode} {res.CurrentRespose.StatusCode}";
                            }
                        }
                        else
                        {
                            if (res.WebExceptionStatusCode != 0)
                            {
                                msg_ =
                                    $"network err code:{(int) res.WebExceptionStatusCode} {res.WebExceptionStatusCode}";
                            }
                            else
                            {
                                msg_ = res.CurrentRespose.ErrorMessage;
                            }
                        }

                        ShowMsg(msg_);
                        Log.Logger.Error(msg_);
                        if (ViewModelLocator.AccServiceVM.GameAccStatus == AccStatus.RUNNING)
                        {
                            OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                      CurrentGameInfo.Name,
                                                                      $"{ViewModelLocator.AccServiceVM.CurrentNodeInfo.IP}:{ViewModelLocator.AccServiceVM.CurrentNodeInfo.Port}",
                                                                      ViewModelLocator.AccServiceVM.CurrentAccArea,
                                                                      "", "", TriggerButton, false, "网络异常", isAccSwitch: true, enterFromPre: false),
                                                  ViewModelLocator.UserInfoVM.UserInfo);
                        }
                        else
                        {
                            OPLogHelper.PostOpLog(new NodeStartChange(CurrentGameInfo.ID,
                                                                      CurrentGameInfo.Name,
                                                                      "",
                                                                      "", "", "", TriggerButton, false, "网络异常", isAccSwitch: false, enterFromPre: false),
                                                  ViewModelLocator.UserInfoVM.UserInfo);
                        }
                        return;
                    }

                    // Areas are published even when the list is empty, in which case nothing is
                    // fetched and the node tab's own handler does not fetch either.
                    var areas = CurrentGameInfo.GetAreasInfo();
                    GameNodeAreas = new ObservableCollection<OPGameAreaInfo>(areas);
                    // With several areas, only an area found in history is chosen automatically.
                    // Otherwise CurrentSelectArea is left as it is and the user picks.
                    if (areas?.Count > 1)
                    {
                        var last_info = GetGameLastNode(CurrentGameInfo);
                        if (last_info != null && areas.Any(x => x.Area == last_info.Area))
                        {
                            var last_area = areas.FirstOrDefault(x => x.Area == last_info.Area);
                            // The alias is shown when it is not blank, otherwise the name, and
                            // null becomes "".
                            this.LastAccMsg = (!last_area.Alias.IsNullOrWhiteSpace() ? last_area.Alias : last_area.Name) ?? "";
                            CurrentSelectArea = areas.IndexOf(last_area);
                            GetNode(last_area);
                            // GetNode has already set the node tab. This switches back to the area
                            // list while the lines load in the background.
                            if (IsSelectArea)
                            {
                                TabType = NodeSelectTabType.area;
                            }
                        }
                    }
                    else if (areas?.Count == 1)
                    {
                        // A single area needs no choice, so it is selected and its lines are
                        // fetched at once.
                        CurrentSelectArea = 0;
                        GetNode(areas.First());
                    }
                });
            });
        }

        /// <summary>
        /// Returns the stored last line for a game, or null when the "last_node" setting is missing
        /// or has no entry for the game ID. The first entry wins if a game appears more than once.
        /// </summary>
        public HistoryNodeInfo GetGameLastNode(OPGameInfo game)
        {
            var localLastList = new List<HistoryNodeInfo>();
            if (OPNetGlobalSetting.MK.TryGetString("last_node", out string last_info))
            {
                var localLastNodes = last_info.ScriptDeserialize<List<HistoryNodeInfo>>();
                if (localLastNodes.Any(x => x.GameID == game.ID))
                {
                    return localLastNodes.First(x => x.GameID == game.ID);
                }
            }
            return null;
        }

        /// <summary>
        /// Saves one game's last line, area and node ID into the "last_node" list, updating that
        /// game's entry in place or appending one. Node should be "IP:Port", because GetNode
        /// matches history against that joined form.
        /// </summary>
        public void SetGameLastNode(OPGameInfo game, string node, string area, string node_id)
        {
            var localLastList = new List<HistoryNodeInfo>();
            Log.Logger.Information($"last nodel game ->{game.ID} node->{node.FormatIP()} area->{area}");
            if (OPNetGlobalSetting.MK.TryGetString("last_node", out string last_info))
            {
                var local_last = last_info.ScriptDeserialize<List<HistoryNodeInfo>>();
                var node_info = local_last.FirstOrDefault(x => x.GameID == game.ID);
                // An entry with a blank GameID is not updated, and a new entry is appended
                // instead.
                if (node_info != null && !node_info.GameID.IsNullOrWhiteSpace())
                {
                    node_info.Node = node;
                    node_info.Area = area;
                    node_info.NodeID = node_id;
                }
                else
                {
                    local_last.Add(new HistoryNodeInfo()
                    {
                        GameID = game.ID,
                        Node = node,
                        Area = area,
                        NodeID = node_id
                    });
                }
                localLastList.AddRange(local_last);
            }
            else
            {
                // With no stored list yet, a list with just this game is written.
                localLastList.Add(new HistoryNodeInfo()
                {
                    GameID = game.ID,
                    Node = node,
                    Area = area,
                    NodeID = node_id
                });
            }
            // The whole list is serialized and written back each time, so every game's entry goes
            // through this one setting.
            OPNetGlobalSetting.MK.TrySet("last_node", localLastList.GetSerialization());
        }
    }
}
