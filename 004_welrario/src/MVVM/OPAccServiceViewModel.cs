using accelerlib;
using accelerlib.Extension;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using accservice.AcceleService;
using accservice.AcceleService.Controller;
using accservice.AcceleService.Model;
using accservice.Model.Enum;
using CommunityToolkit.Mvvm.ComponentModel;
using welrario.Extension;
using welrario.Model;
using welrario.Model.Enum;
using welrario.MVVM.Model;
using welrario.MVVM.Model.Enum;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;

namespace welrario.MVVM
{
    /// <summary>
    /// Starts and stops the acceleration of one game: picks the mode and node, builds the backend's
    /// config (NetFilterAccService for WFP, WebHook for WEB) from the game, its nodes and the
    /// settings, and keeps the running game, nodes, area and traffic for the views. Start and
    /// Stop are synchronous: callers read GameAccStatus right after.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OPAccServiceViewModel : ObservableObject
    {
        /// <summary>
        /// Cipher of the node lines; GameNodeInfo carries none.
        /// </summary>
        public string NodeMethod { get; set; } = "aes-256-gcm";

        /// <summary>
        /// Period of the heartbeat and traffic analytics while running.
        /// </summary>
        public int BeatInterval { get; set; } = 60000;

        private AccStatus _GameAccStatus = AccStatus.STOPPED;
        public AccStatus GameAccStatus
        {
            get { return _GameAccStatus; }
            set { SetProperty(ref _GameAccStatus, value); }
        }

        private OPGameInfo _CurrentAccGame;
        public OPGameInfo CurrentAccGame
        {
            get { return _CurrentAccGame; }
            set { SetProperty(ref _CurrentAccGame, value); }
        }

        private GameNodeInfo _CurrentNodeInfo;
        public GameNodeInfo CurrentNodeInfo
        {
            get { return _CurrentNodeInfo; }
            set { SetProperty(ref _CurrentNodeInfo, value); }
        }

        /// <summary>
        /// 下载线路
        /// </summary>
        private GameNodeInfo _CurrentDLNodeInfo;
        public GameNodeInfo CurrentDLNodeInfo
        {
            get { return _CurrentDLNodeInfo; }
            set { SetProperty(ref _CurrentDLNodeInfo, value); }
        }

        /// <summary>
        /// 登录线路
        /// </summary>
        private GameNodeInfo _CurrentSNNodeInfo;
        public GameNodeInfo CurrentSNNodeInfo
        {
            get { return _CurrentSNNodeInfo; }
            set { SetProperty(ref _CurrentSNNodeInfo, value); }
        }

        private string _CurrentAccArea;
        public string CurrentAccArea
        {
            get { return _CurrentAccArea; }
            set { SetProperty(ref _CurrentAccArea, value); }
        }

        /// <summary>
        /// Live traffic: the redirector's figures (WFP), or the local proxy's counters since the
        /// session started, every second (WEB).
        /// </summary>
        private GameFlowInfo _CurrentGameFlowInfo = new GameFlowInfo();
        public GameFlowInfo CurrentGameFlowInfo
        {
            get { return _CurrentGameFlowInfo; }
            set { SetProperty(ref _CurrentGameFlowInfo, value); }
        }

        private IAccService CurrentAccService;
        private DateTime StartTime;
        private Timer BeatTimer;
        private Timer FlowTimer;
        private long WebInBase, WebOutBase;
        private HistoricalFlowInfo LastFlow = new HistoricalFlowInfo();
        private DateTime LastFlowTime;
        private string GameDelay = "";
        private int Protocol;

        public OPAccServiceViewModel()
        {
            NFController.GameFlowEvent += NFController_GameFlowEvent;
        }

        /// <summary>
        /// A game card passes only the game: its details are fetched again, and the mode, the area
        /// (the last one used, else the first) and the node (the last one when the settings prefer
        /// it, else the fastest) are picked here. The node window passes all of them. The download
        /// and login lines always come from the area's node list.
        /// </summary>
        public void Start(OPGameInfo game, BIGameAccImportInfo op, GameNodeInfo node = null, AccModeEntity mode = null, string area = null)
        {
            var begin = DateTime.Now;
            GameAccStatus = AccStatus.STARTING;
            GameNodeInfo dlNode = null, snNode = null;
            AccStartStatus status = null;
            var failure = "";
            var nodeVM = ViewModelLocator.GameNodeVM;
            GameDelay = "";
            try
            {
                if (area == null)
                {
                    var detail = new NetGameDetail(game.ID);
                    detail.Fire();
                    if (detail.OPRes?.Code == 1 && detail.GameInfo != null)
                    {
                        game = detail.GameInfo;
                    }
                }
                mode ??= game.GetAccModes().First();
                var last = nodeVM.GetGameLastNode(game);
                var areas = game.GetAreasInfo();
                area ??= areas.Any(x => x.Area == last?.Area) ? last.Area : areas.FirstOrDefault()?.Area;

                var nodesInfo = new NetGetGameNode(game.ID, area, node?.ID.ToString() ?? last?.NodeID);
                nodesInfo.Fire();
                dlNode = nodesInfo.NodesRes?.DownloadNode;
                snNode = nodesInfo.NodesRes?.LoginProxy;
                node ??= PickNode(nodeVM, game, nodesInfo.NodesRes?.Nodes, mode, last);
                Protocol = (int)nodeVM.CurrentProtocol;

                var super = AppHelper.IsSuperMode ? ViewModelLocator.SuperModeSettingVM.GetSuperGlobalSetting() : null;
                if (node == null)
                {
                    failure = "没有可用的加速节点";
                }
                else if (mode.Type == AccModeType.WFP)
                {
                    CurrentAccService = new NetFilterAccService();
                    status = CurrentAccService.Start(GetNetFilterConfig(game, node, dlNode, snNode, super));
                }
                else if (mode.Type == AccModeType.WEB)
                {
                    CurrentAccService = new WebHook();
                    status = CurrentAccService.Start(GetWebHookConfig(game, node, super));
                }
                else
                {
                    failure = "不支持的加速模式 " + mode.ModeName;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
                failure = ex.Message;
            }

            var handle_duration = (int)(DateTime.Now - begin).TotalMilliseconds;
            if (status?.IsStart == true)
            {
                CurrentAccGame = game;
                CurrentNodeInfo = node;
                CurrentDLNodeInfo = dlNode;
                CurrentSNNodeInfo = snNode;
                CurrentAccArea = area;
                CurrentGameFlowInfo = new GameFlowInfo();
                LastFlow = new HistoricalFlowInfo();
                StartTime = LastFlowTime = DateTime.Now;
                WebInBase = (CurrentAccService as WebHook)?.GetInFlow() ?? 0;
                WebOutBase = (CurrentAccService as WebHook)?.GetOutFlow() ?? 0;
                FlowTimer = new Timer(WebFlow, null, 1000, 1000);
                GameAccStatus = AccStatus.RUNNING;
                Log.Logger.Information($"acc started game->{game.ID} mode->{mode.Type} node->{node.IP.FormatIP()}:{node.Port} area->{area}");
                nodeVM.SetGameLastNode(game, $"{node.IP}:{node.Port}", area, node.ID.ToString());
                ViewModelLocator.LocalGameVM.InsertLocalGameInfo(game);
                BeatTimer = new Timer(Beat, null, BeatInterval, BeatInterval);
                OPLogHelper.PostOpLog(new GameAccEvent(new BIGameAcc(game, node, "started", area, true, "", handle_duration, 0, Protocol), op), ViewModelLocator.UserInfoVM?.UserInfo);
                if (WebHook.GetSystemProxyStatus() && !WebHook.IsCurrentAccProxySetting($"127.0.0.1:{(CurrentAccService as WebHook)?.CurrentConfig.localPort}"))
                {
                    _ = AskClosingSystemProxy();
                }
            }
            else
            {
                // A failed backend has already stopped what it started.
                CurrentAccService = null;
                GameAccStatus = AccStatus.STOPPED;
                if (failure.IsNullOrWhiteSpace())
                {
                    failure = $"加速启动失败 {status?.Status}";
                }
                Log.Logger.Error($"acc start failed game->{game?.ID} {failure}");
                UI.CustomControl.Toast.Show(failure);
                OPLogHelper.PostOpLogs(new List<VoEvent>
                {
                    new GameAccEvent(new BIGameAcc(game, node, "starting", area, false, failure, handle_duration, 0, Protocol), op),
                    new GameAccErrEvent(game?.ID, game?.Name, LogPath, failure)
                }, ViewModelLocator.UserInfoVM?.UserInfo);
            }
        }

        public void Stop(BIGameAccImportInfo op)
        {
            StopAcc(CurrentAccGame, CurrentNodeInfo, CurrentAccArea, new AppErrInfo() { ErrType = AppErrType.None }, op);
        }

        /// <summary>
        /// Stops the backend and reports the session for the given game, node and area; an error
        /// other than None is reported too.
        /// </summary>
        public void StopAcc(OPGameInfo game, GameNodeInfo node, string area, AppErrInfo err, BIGameAccImportInfo op)
        {
            GameAccStatus = AccStatus.STOPPING;
            BeatTimer?.Dispose();
            BeatTimer = null;
            FlowTimer?.Dispose();
            FlowTimer = null;
            PostFlow();
            try
            {
                CurrentAccService?.Stop();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
            CurrentAccService = null;
            GameAccStatus = AccStatus.STOPPED;
            Log.Logger.Information($"acc stopped game->{game?.ID} {op?.action_type}");

            var events = new List<VoEvent>
            {
                new GameAccEvent(new BIGameAcc(game, node, "stop", area, true, err?.ErrMsg, 0, (long)(DateTime.Now - StartTime).TotalSeconds, Protocol), op)
            };
            if (err != null && err.ErrType != AppErrType.None)
            {
                events.Add(new GameAccErrEvent(game?.ID, game?.Name, LogPath, err.ErrType.ToString()));
            }
            OPLogHelper.PostOpLogs(events, ViewModelLocator.UserInfoVM?.UserInfo);
        }

        private static string LogPath => Path.Combine(Directory.GetCurrentDirectory(), "logs");

        /// <summary>
        /// The last node used when the global node mode is 1 or the game prefers its history,
        /// otherwise the fastest reachable one, else the first the server lists.
        /// </summary>
        private GameNodeInfo PickNode(GameNodeViewModel nodeVM, OPGameInfo game, List<GameNodeInfo> nodes, AccModeEntity mode, HistoryNodeInfo last)
        {
            if (nodes == null || !nodes.Any())
            {
                return null;
            }
            if ((ViewModelLocator.AppSettingVM.AccNodeMode == 1 || ViewModelLocator.LocalGameVM.GetLocalGameInfo(game.ID).PriorityHistoryNode)
                && nodes.Any(x => $"{x.IP}:{x.Port}" == last?.Node))
            {
                return nodes.First(x => $"{x.IP}:{x.Port}" == last?.Node);
            }
            var fastest = nodeVM.GetLocalNode(nodes, (int)mode.Type).OrderBy(x => x.Delay).FirstOrDefault();
            GameDelay = fastest?.Delay.ToString() ?? "";
            return fastest?.GameNodeInfo ?? nodes.First();
        }

        /// <summary>
        /// A local proxy config for a node line, or for the super-mode test proxy when that one is
        /// complete.
        /// </summary>
        private LocalConfig GetLocalConfig(GameNodeInfo node, LocalTestConfig test, int localPort)
        {
            if (test?.Available() == true && int.TryParse(test.Port, out var port))
            {
                return new LocalConfig() { Local = "127.0.0.1", Local_Port = localPort, IP = test.IP, Port = port, Method = test.Method, Password = test.Password };
            }
            return new LocalConfig()
            {
                Local = "127.0.0.1",
                Local_Port = localPort,
                IP = node.IP,
                Port = node.Port,
                Method = NodeMethod,
                Password = node.Key,
                PluginName = node.PluginName,
                PluginOption = node.PluginOption
            };
        }

        /// <summary>
        /// WFP: the game's processes go to a local proxy on the chosen node (its download and login
        /// lines added for the ACL's dl:/si: domains); the download processes, when the game names
        /// any, go to a second one on the download line (the chosen node when the game's setting
        /// fills the site from it or there is no download line).
        /// </summary>
        private NetFilterConfig GetNetFilterConfig(OPGameInfo game, GameNodeInfo node, GameNodeInfo dlNode, GameNodeInfo snNode, SuperGlobalSetting super)
        {
            var def = game.GetDefSetting();
            var gameTest = super?.ProxyList.Find(x => x.Type == 0);
            var siteTest = super?.ProxyList.Find(x => x.Type == 1);

            var gameConfig = GetLocalConfig(node, gameTest, NetworkHelper.GetAvailablePort(11080));
            var dl = dlNode ?? (def?.NodeFillDownload == 1 ? node : null);
            if (dl != null)
            {
                gameConfig.DLIP = dl.IP;
                gameConfig.DLPort = dl.Port;
                gameConfig.DLMethod = NodeMethod;
                gameConfig.DLPassword = dl.Key;
            }
            if (snNode != null)
            {
                gameConfig.SIIP = snNode.IP;
                gameConfig.SIPort = snNode.Port;
                gameConfig.SIMethod = NodeMethod;
                gameConfig.SIPassword = snNode.Key;
            }

            LocalConfig siteConfig = null;
            if (!game.DownPkg.IsNullOrWhiteSpace() || siteTest?.Available() == true)
            {
                siteConfig = GetLocalConfig(def?.NodeFillSite == 1 ? node : dlNode ?? node, siteTest, NetworkHelper.GetAvailablePort(gameConfig.Local_Port + 1));
            }

            return new NetFilterConfig(gameConfig, siteConfig, game.Route)
            {
                ProxyProcess = (gameTest?.Available() == true && !gameTest.PkgName.IsNullOrWhiteSpace() ? gameTest.PkgName : game.GamePkg) ?? "",
                ProxySiteProcess = siteTest?.Available() == true && !siteTest.PkgName.IsNullOrWhiteSpace() ? siteTest.PkgName : game.DownPkg,
                LimitProcess = game.SpeedLimitProgressList,
                LimitSpeed = game.SpeedLimitProgressRate,
                OpenICMP = game.IcmpSwitch == 1,
                ICMPAddress = gameConfig.IP,
                ICMPDelay = game.IcmpDelayTime > 0 ? game.IcmpDelayTime : int.TryParse(def?.ICMPDelay, out var delay) ? delay : -1,
                ICMPProxy = def?.ICMPProxy == 1,
                BypassDns = !ViewModelLocator.AppSettingVM.RemoteDns,
                RemoteDns = super?.RemoteDns.IsNullOrWhiteSpace() == false ? super.RemoteDns : game.Dns,
                DnsConfig = game.DnsConfig,
                TcpDebug = super?.TcpDebug == true,
                IsNodelay = true,
                LocalRedirectorAddress = $"{gameConfig.Local}:{gameConfig.Local_Port}",
                LocalSiteRedirectorAddress = siteConfig == null ? null : $"{siteConfig.Local}:{siteConfig.Local_Port}",
            };
        }

        /// <summary>
        /// WEB: the chosen node (or the super-mode site test proxy) behind the system PAC, with the
        /// game's route lines as the site rules.
        /// </summary>
        private WebHookConfig GetWebHookConfig(OPGameInfo game, GameNodeInfo node, SuperGlobalSetting super)
        {
            var test = super?.ProxyList.Find(x => x.Type == 1);
            if (test?.Available() == true && int.TryParse(test.Port, out var port))
            {
                return new WebHookConfig(test.IP, port, test.Method, test.Password, game.Route);
            }
            return new WebHookConfig(node.IP, node.Port, NodeMethod, node.Key, game.Route, "", node.PluginName, node.PluginOption);
        }

        private void NFController_GameFlowEvent(object sender, GameFlowEventArgs e)
        {
            if (GameAccStatus == AccStatus.RUNNING)
            {
                CurrentGameFlowInfo = e.GameFlowInfo;
            }
        }

        /// <summary>
        /// A system proxy other than this client's own (WEB's local port) is on: the box offers to
        /// clear it and remembers the answer when "don't ask again" is ticked.
        /// </summary>
        private async Task AskClosingSystemProxy()
        {
            if (await ViewModelLocator.MsgBoxVM.ShowMsgWinAsync("检测到系统代理已开启，可能影响加速效果", "是否关闭系统代理？", isCancel: true, boxMsgType: MsgBoxMsgType.system_proxy) == System.Windows.MessageBoxResult.OK)
            {
                WebHook.ClosedProxy();
            }
        }

        /// <summary>
        /// WEB: the local proxy's counters less those at the session's start.
        /// </summary>
        private void WebFlow(object state)
        {
            if (CurrentAccService is WebHook webHook)
            {
                CurrentGameFlowInfo = new GameFlowInfo() { TotalInBytes = webHook.GetInFlow() - WebInBase, TotalOutBytes = webHook.GetOutFlow() - WebOutBase };
            }
        }

        private void Beat(object state)
        {
            try
            {
                if (GameAccStatus != AccStatus.RUNNING)
                {
                    return;
                }
                OPLogHelper.PostOpLog(new GameBeat(new BIGameAcc(CurrentAccGame, CurrentNodeInfo, "started", CurrentAccArea, true, "", 0, (long)(DateTime.Now - StartTime).TotalSeconds, Protocol), BeatInterval / 1000.0), ViewModelLocator.UserInfoVM?.UserInfo);
                PostFlow();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Posts the session's traffic totals and what was added since the last post.
        /// </summary>
        private void PostFlow()
        {
            if (CurrentAccService == null || CurrentAccGame == null)
            {
                return;
            }
            WebFlow(null);
            var flow = CurrentGameFlowInfo;
            var now = new HistoricalFlowInfo()
            {
                Game_Flow = flow.GetProcessFlow(),
                Download_Flow = flow.GetDlProcessFlow(),
                Limit_Flow = flow.GetLimitFlow(),
                TotalFlow = flow.GetTotalFlow()
            };
            var interval = Math.Max((DateTime.Now - LastFlowTime).TotalSeconds, 1);
            OPLogHelper.PostOpLog(new GameFlowEvent(CurrentAccGame.ID, CurrentAccGame.Name,
                                                    $"{CurrentNodeInfo?.IP}:{CurrentNodeInfo?.Port}", CurrentAccArea,
                                                    now.TotalFlow, now.Game_Flow, now.Download_Flow, now.Limit_Flow,
                                                    now.TotalFlow - LastFlow.TotalFlow, now.Game_Flow - LastFlow.Game_Flow,
                                                    now.Download_Flow - LastFlow.Download_Flow, now.Limit_Flow - LastFlow.Limit_Flow,
                                                    interval, (int)((now.TotalFlow - LastFlow.TotalFlow) / interval),
                                                    "", GameDelay, CurrentNodeInfo?.RegionReal),
                                  ViewModelLocator.UserInfoVM?.UserInfo);
            LastFlow = now;
            LastFlowTime = DateTime.Now;
        }
    }
}
