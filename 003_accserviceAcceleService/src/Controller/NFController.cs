/*
 * Starts and stops an external redirector process and an optional local DNS proxy, then drives the
 * redirector over a named pipe. StartNF may write dns.yml and launch the DNS proxy, waiting for
 * its output to report a listener. It then sets up the driver, ends older redirector processes,
 * opens a PipeServer named by a fresh GUID and starts the redirector with that GUID. The connect
 * handler marks State as Started, which ends StartNF's wait, and sends lower-cased JSON start
 * parameters. Incoming JSON lines update CurrentGameFlowInfo and raise the static GameFlowEvent.
 */
using accelerlib;
using accelerlib.Extension;
using accelerlib.NetService.Model;
using accelerlib.Utils;
using accservice.AcceleService.Model;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization;
using System.Diagnostics;
using System.IO;

using System.Reflection;
using System.Runtime.Versioning;
using Newtonsoft.Json;
using Serilog;

namespace accservice.AcceleService.Controller
{
    [SupportedOSPlatform("windows")]
    public class NFController
    {
        /// <summary>
        /// Log path handed to the redirector through --log, relative to the working directory.
        /// </summary>
        private string redirector_log = @".\logs\opfilter.log";
        private string dns_redirector = @"opns.exe";
        /// <summary>
        /// Static, so handlers added through GameFlowEvent receive game-flow updates from every
        /// NFController instance.
        /// </summary>
        protected static EventHandler<GameFlowEventArgs> _gameFlowEvent;

        public static event EventHandler<GameFlowEventArgs> GameFlowEvent
        {
            add
            {
                _gameFlowEvent += value;
            }
            remove
            {
                _gameFlowEvent -= value;
            }
        }
        public NetFilterConfig netFilterConfig { get; set; }
        public bool LoclDnsServiceOpen { get; private set; }

        public AppState DnsState { get; private set; }

        /// <summary>
        /// Written by the pipe connect and disconnect handlers on the pipe's task, and polled by
        /// StartNF's wait loop.
        /// </summary>
        public AppState State;

        public Process Instance;
        public Process DnsInstance;

        /// <summary>
        /// Created anew by each StartNF. SetLimit and the connect handler send through it, so they
        /// need StartNF to have reached the pipe step.
        /// </summary>
        public PipeServer Pipe;

        public const string ProxyAppName = "opredirector.exe";
        
        #region public method

        /// <summary>
        /// Returns OK, Err, or a non-None result from the driver setup. DNS problems do not fail
        /// the start; they switch the run to BypassDns instead.
        /// </summary>
        public NetFilterStatus StartNF(NetFilterConfig config)
        {
            try
            {
                if (!ProxyAppName.FileExist())
                {
                    Log.Logger.Error("redirector not found");
                    return NetFilterStatus.Err;
                }
                netFilterConfig = config;
            
                // The local DNS proxy is tried only when DNS is not bypassed and upstreams are
                // configured. Any failure inside leaves LoclDnsServiceOpen false, which forces
                // BypassDns below.
                if (!netFilterConfig.BypassDns && netFilterConfig.DnsConfig?.UPStreams.IsNullOrWhiteSpace() == false)
                {

                    if (File.Exists(dns_redirector))
                    {
                        // The DNS proxy is configured and started only after KillProcess reports
                        // true for the old one; otherwise it is skipped and DNS ends up bypassed.
                        if (ProcessUtil.Current.KillProcess(Path.GetFileNameWithoutExtension(dns_redirector), 5))
                        {
                            var upstreams = netFilterConfig.DnsConfig.UPStreams;
                            // Upstreams are one per CRLF-separated line; blank lines are removed.
                            var dnsArray = upstreams?.Split("\r\n").ToList();
                            dnsArray?.RemoveAll(x => x.IsNullOrWhiteSpace());
                            if (dnsArray != null && dnsArray.Any())
                            {
                                // The TCP reachability check runs only when the redirector file's
                                // private version part is above 14.
                                if (FileVersionInfo.GetVersionInfo(ProxyAppName).FilePrivatePart > 14)
                                {
                                    List<string> checkedDns = new List<string>();
                                    dnsArray.ForEach(x =>
                                    {
                                        var tcpIndex = x.IndexOf("tcp://", StringComparison.Ordinal);
                                        if (tcpIndex != -1)
                                        {
                                            var tcpAddress = x.Substring(tcpIndex + 6);
                                            int tcpSocketPort = 53;
                                            var addressParts = tcpAddress.Split(":");
                                            if (addressParts.Length == 2 && int.TryParse(addressParts.Last(), out var port))
                                            {
                                                tcpSocketPort = port;
                                            }

                                            if (NetworkHelper
                                                .IsTcpPortOpen(addressParts.First(), tcpSocketPort, 2000)
                                                .GetAwaiter().GetResult() == false)
                                            {
                                                var dnsstr = x.Replace("tcp://", "");
                                                checkedDns.Add(dnsstr);
                                                Log.Warning(
                                                    $"dns {addressParts.First()}:{tcpSocketPort} connect failed converter {x} -> {dnsstr}");
                                            }
                                            else
                                            {
                                                checkedDns.Add(x);
                                            }
                                        }
                                        else
                                        {
                                            checkedDns.Add(x);
                                        }
                                    });

                                    dnsArray = new List<string>(checkedDns);
                                }

                                // The 1/0 flags in DnsConfig map to booleans, and the YAML keys
                                // follow camel case.
                                DnsProxyEntity dnsProxyEntity = new DnsProxyEntity()
                                {
                                    Cache = netFilterConfig.DnsConfig.IsCache == 1 ? true : false,
                                    Fastest_Addr = netFilterConfig.DnsConfig.IsFastAddress == 1 ? true : false,
                                    All_Servers = netFilterConfig.DnsConfig.IsConcurrentQuery == 1 ? true : false,
                                    UpStream = dnsArray.Select(x => x).ToList()
                                };

                                var yaml =
                                    new SerializerBuilder()
                                        .WithNamingConvention(CamelCaseNamingConvention.Instance)
                                        .Build()
                                        .Serialize(dnsProxyEntity);
                                AppHelper.ClearDnsLocalLoger();
                                // The proxy is started with --config-path=dns.yml, so this file
                                // must be written before the process starts.
                                File.WriteAllText("dns.yml", yaml, System.Text.Encoding.UTF8);
                                if (AppHelper.IsSuperMode)
                                {
                                    AppHelper.DnsLocalLogger.Information(
                                        "------------------------------------------------------------------------------------------------------");
                                }

                                DnsInstance = AppHelper.GetProcess();

                                DnsInstance.StartInfo.FileName = dns_redirector;
                                // Uses +=, so any arguments already on the returned process are
                                // kept ahead of these.
                                DnsInstance.StartInfo.Arguments +=
                                    " --config-path=dns.yml  --ipv6-disabled " + (AppHelper.IsSuperMode ? "-v" : "");
                                // Both output streams feed the same handler, which moves DnsState
                                // from Starting to Started or Stopped.
                                DnsInstance.OutputDataReceived += DnsInstance_OutputDataReceived;
                                DnsInstance.ErrorDataReceived += DnsInstance_OutputDataReceived;
                                DnsInstance.StartInfo.Verb = "runas";
                                DnsState = AppState.Starting;
                                DnsInstance.Start();
                                DnsInstance.BeginOutputReadLine();
                                DnsInstance.BeginErrorReadLine();
                                // Polls every 10 ms for up to 1000 rounds (about 10 s). If neither
                                // state is reached, the local DNS stays off.
                                for (int i = 0; i < 1000; i++)
                                {
                                    Thread.Sleep(10);
                                    if (DnsState == AppState.Started)
                                    {
                                        LoclDnsServiceOpen = true;
                                        break;
                                    }
                                    else if (DnsState == AppState.Stopped)
                                    {
                                        Log.Error("dns proxy start failed dns bypass");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                Log.Warning("not found upstream ");
                            }
                        }
                        else
                        {
                            Log.Warning("opns not kill");
                        }
                    }

                    // Without a running local DNS, the redirector is told to bypass DNS.
                    if (!LoclDnsServiceOpen)
                    {
                        netFilterConfig.BypassDns = true;
                    }
                    else
                    {
                        Log.Information("open local dns");
                    }
                }
                // Any status other than None from the driver setup ends the start with that
                // status.
                var diverResult = new NetfilterSetupServer().SetupDirver();
                if (diverResult != NetFilterStatus.None)
                {
                    return diverResult;
                }


                // A leftover redirectorsocks.txt is removed before the new run; a failed delete is
                // ignored.
                if (File.Exists("redirectorsocks.txt"))
                {
                    try
                    {
                        File.Delete("redirectorsocks.txt");
                    }
                    catch
                    {
                    }
                }

                // Runs up to five rounds of killing each running redirector process, pausing 1 s
                // between rounds and stopping early once none remain. Kill errors are ignored, and
                // the check after the loop returns Err if any process survives.
                for (int i = 0; i < 5; i++)
                {
                    Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProxyAppName)).ToList().ForEach(app =>
                    {
                        try
                        {
                            app.Kill();
                        }
                        catch
                        {
                        }
                    });
                    if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProxyAppName)).Any() == false)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(1000);
                }

                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProxyAppName)).Any())
                {
                    Log.Logger.Error("未能正确关闭 redirector");
                    return NetFilterStatus.Err;
                }

                // The same GUID names the pipe and is passed to the redirector as -g. Handlers are
                // attached before Start so an early connect is not missed.
                string pipeId = Guid.NewGuid().ToString();
                Pipe = new PipeServer(pipeId);
                Pipe.ClientConnectedEvent += Pipe_ClientConnectedEvent;
                Pipe.ClientDisconnectedEvent += Pipe_ClientDisconnectedEvent;
                Pipe.MessageReceivedEvent += Pipe_MessageReceivedEvent;
                Pipe.Start();


                Instance = AppHelper.GetProcess();

                Instance.StartInfo.FileName = ProxyAppName;
                // -d and --super_debug are "1" in super mode and "0" otherwise.
                Instance.StartInfo.Arguments =
                    $@"-g {pipeId} -d {(AppHelper.IsSuperMode ? "1" : "0")} --log ""{redirector_log}"" --super_debug ""{(AppHelper.IsSuperMode ? "1" : "0")}""";

                Instance.StartInfo.Verb = "runas";
                Instance.StartInfo.RedirectStandardInput = false;
                Instance.StartInfo.RedirectStandardOutput = false;
                Instance.StartInfo.UseShellExecute = false;
                Instance.StartInfo.CreateNoWindow = true;

                Instance.ErrorDataReceived += Instance_ErrorDataReceived;

                

                // State must be Starting before the process starts. The pipe handlers move it to
                // Started or Stopped when the redirector connects or leaves.
                State = AppState.Starting;
                Instance.Start();
                Instance.BeginErrorReadLine();
                // Waits up to about 10 s in 10 ms steps. Started returns OK; Stopped stops
                // everything and returns Err; a timeout still returns OK.
                for (int i = 0; i < 1000; i++)
                {
                    Thread.Sleep(10);
                    if (State == AppState.Started)
                    {
                        return NetFilterStatus.OK;
                    }
                    else if (State == AppState.Stopped)
                    {
                        Log.Error("nf start failed");
                        this.Stop();
                        return NetFilterStatus.Err;
                    }
                }

                return NetFilterStatus.OK;
            }
            catch (Exception e)
            {
                // Any exception in the start sequence is logged and reported as Err, with no other
                // cleanup here.
                Log.Logger.Error(e,MethodInfo.GetCurrentMethod().Name);
                return NetFilterStatus.Err;
            }
        }

        #endregion

        #region private method

        /// <summary>
        /// Only non-blank lines received while DnsState is Starting change the state. An exited
        /// process gives Stopped, a line containing "listener" gives Started, and "[failed]" or
        /// "stopped dns proxy server" gives Stopped. In super mode every non-blank line is also
        /// logged.
        /// </summary>
        private void DnsInstance_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Data) == false)
            {
                if (AppHelper.IsSuperMode)
                {
                    AppHelper.DnsLocalLogger.Information("dns proxy-> " + e.Data);
                }

                if (DnsState == AppState.Starting)
                {
                    if (DnsInstance.HasExited)
                    {
                        DnsState = AppState.Stopped;
                        return;
                    }

                    if (e.Data.Contains("listener"))
                    {
                        DnsState = AppState.Started;
                        // Outside super mode, stdout reading stops once the proxy is up; stderr
                        // stays attached.
                        if (AppHelper.IsSuperMode == false)
                        {
                            DnsInstance.OutputDataReceived -= DnsInstance_OutputDataReceived;
                            DnsInstance.CancelOutputRead();
                        }
                    }
                    else if (e.Data.Contains("[failed]") || e.Data.Contains("stopped dns proxy server"))
                    {
                        DnsState = AppState.Stopped;
                    }
                }
            }
        }

        private void Instance_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Log.Logger.Error(e.Data);
        }


        #endregion
        #region event method

        /// <summary>
        /// A message may hold several newline-separated lines. Each JSON line replaces
        /// CurrentGameFlowInfo and raises GameFlowEvent with this controller as sender. An
        /// exception ends the remaining lines of that message silently.
        /// </summary>
        private void Pipe_MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
        {
            if (e.Message != null)
            {
                try
                {
                    var lines = e.Message.Split('\n').ToList();
                    lines.RemoveAll(x => string.IsNullOrEmpty(x));
                    foreach (var message  in lines)
                    {

                        if (!string.IsNullOrWhiteSpace(message) && message.IsJson()){
                        CurrentGameFlowInfo = message.ScriptDeserialize<GameFlowInfo>();


                        _gameFlowEvent?.Invoke(this, new GameFlowEventArgs(CurrentGameFlowInfo));
                            }

                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 获取当前实时游戏信息
        /// </summary>
        public GameFlowInfo CurrentGameFlowInfo { get; private set; } = new GameFlowInfo();

        /// <summary>
        /// Losing the redirector's pipe marks State as Stopped, which makes a waiting StartNF stop
        /// everything and return Err.
        /// </summary>
        private void Pipe_ClientDisconnectedEvent(object sender, ClientDisconnectedEventArgs e)
        {
            Log.Logger.Information("pipe disconnected " + e.ClientId);
            State = AppState.Stopped;
        }

        /// <summary>
        /// Runs on the pipe's task once the redirector connects. It marks State as Started, then
        /// builds and sends the start parameters.
        /// </summary>
        private void Pipe_ClientConnectedEvent(object sender, ClientConnectedEventArgs e)
        {
            Log.Logger.Information("pipe connected " + e.ClientId);
            State = AppState.Started;

            #region


            string processName = "";

            // Each process list holds one name per line. Lines are stripped of \r and joined with
            // commas, so "game.exe\r\nlauncher.exe\r\n" becomes "game.exe,launcher.exe".
            var processArray = netFilterConfig.ProxyProcess.Split('\n').ToList();
            processArray.RemoveAll(x => x.IsNullOrWhiteSpace());
            if (processArray != null && processArray.Any())
            {
                foreach (var item in processArray)
                {
                    processName += item.Replace("\r", "");
                    processName += ",";
                }

                // Drops the trailing comma left by the loop.
                if (processName.Count() > 0)
                {
                    processName = processName.Substring(0, processName.Length - 1);
                    if (AppHelper.IsSuperMode)
                    {
                        Log.Logger.Information("filter game app->" + processName);
                    }
                }
            }

            #endregion

            #region


            string site_ProcessName = "";

            // Site and limit lists may be null; they then stay empty strings.
            var site_ProcessNameArray = netFilterConfig.ProxySiteProcess?.Split('\n').ToList();
            site_ProcessNameArray?.RemoveAll(x => x.IsNullOrWhiteSpace());
            if (site_ProcessNameArray != null && site_ProcessNameArray.Any())
            {
                foreach (var item in site_ProcessNameArray)
                {
                    site_ProcessName += item.Replace("\r", "");
                    site_ProcessName += ",";
                }

                if (site_ProcessName.Count() > 0)
                {
                    site_ProcessName = site_ProcessName.Substring(0, site_ProcessName.Length - 1);

                    if (AppHelper.IsSuperMode)
                    {
                        Log.Logger.Information("filter site app->" + site_ProcessName);
                    }
                }
            }

            #endregion

            #region

            string limit_processName = "";

            var limit_ProcessNameArray = netFilterConfig.LimitProcess?.Split('\n').ToList();
            limit_ProcessNameArray?.RemoveAll(x => x.IsNullOrWhiteSpace());
            if (limit_ProcessNameArray != null && limit_ProcessNameArray.Any())
            {
                foreach (var item in limit_ProcessNameArray)
                {
                    limit_processName += item.Replace("\r", "");
                    limit_processName += ",";
                }

                if (limit_processName.Count() > 0)
                {
                    limit_processName = limit_processName.Substring(0, limit_processName.Length - 1);
                    if (AppHelper.IsSuperMode)
                    {
                        Log.Logger.Information("limit  app->" + limit_processName);
                    }
                }
            }

            #endregion


            // Only a warning: the start message is still sent with empty game and site lists.
            if (site_ProcessName.IsNullOrWhiteSpace() && processName.IsNullOrWhiteSpace())
            {
                Log.Logger.Warning("game and site game not found any porcess");
            }
            // The whole JSON, keys and values alike, is lower-cased before sending, so process
            // names and addresses also go out in lower case. Ports come from
            // NetworkHelper.GetAvailablePort called with 8766 and 8777. ICMP delay is switched on
            // only when ICMPDelay is positive, and negative delays are sent as 0.
            // Bypass_ProcessNames carries the DNS proxy's executable name.
            var message = JsonConvert.SerializeObject(new NetfilterPipParameter()
            {
                Address = netFilterConfig.LocalRedirectorAddress,
                TcpPort = NetworkHelper.GetAvailablePort(8766),
                SiteTcpPort = NetworkHelper.GetAvailablePort(8777),
                Status = PipStatus.Start,
                ProcessNames = processName,
                Limit_ProcessNames = limit_processName,
                Limit_Speed = netFilterConfig.LimitSpeed,
                ByPassDns = netFilterConfig.BypassDns,
                OpenICMP = netFilterConfig.OpenICMP,
                DnsServer = LoclDnsServiceOpen ? "127.0.0.1" : netFilterConfig.RemoteDns,
                ICMP_Address = netFilterConfig.ICMPAddress,
                Site_ProcessNames = site_ProcessName,
                Site_Address = netFilterConfig.LocalSiteRedirectorAddress,
                OpenICMP_Delay = netFilterConfig.ICMPDelay>0,
                IcmpDelay = netFilterConfig.ICMPDelay<0?0:netFilterConfig.ICMPDelay,
                IcmpProxy = netFilterConfig.ICMPProxy,
                TcpDebug =netFilterConfig.TcpDebug,
                Bypass_ProcessNames = dns_redirector
            }).ToLower();

            // The send is not awaited, so its TaskResult is not checked here.
            Pipe.SendMessage(Pipe.ServerId,message);

        }

        #endregion


        /// <summary>
        /// Sends a Modifier message with a new limit list and speed over the running pipe.
        /// limit_process uses the same one-name-per-line format as the start lists, and Pipe must
        /// already exist.
        /// </summary>
        public void SetLimit(string limit_process,int limit_speed)
        {

            #region


            string limit_processName = "";

            var limit_ProcessNameArray = limit_process.Split('\n').ToList();
            limit_ProcessNameArray?.RemoveAll(x => x.IsNullOrWhiteSpace());
            if (limit_ProcessNameArray != null && limit_ProcessNameArray.Any())
            {
                foreach (var item in limit_ProcessNameArray)
                {
                    limit_processName += item.Replace("\r", "");
                    limit_processName += ",";
                }

                if (limit_processName.Count() > 0)
                {
                    limit_processName = limit_processName.Substring(0, limit_processName.Length - 1);
                    if (AppHelper.IsSuperMode)
                    {
                        Log.Logger.Information("limit changed  app->" + limit_processName);
                    }
                }
            }

            #endregion
            // Only status, limit list and speed are set, and the JSON is lower-cased like the
            // start message.
            var message = JsonConvert.SerializeObject(new NetfilterPipParameter()
            {
                Status = PipStatus.Modifier,
                Limit_ProcessNames = limit_processName,
                Limit_Speed = limit_speed,

            }).ToLower();
            Pipe.SendMessage(Pipe.ServerId, message);
        }

        /// <summary>
        /// Stops the pipe first, so its cancellation suppresses the disconnect event, then waits 1
        /// s and kills whichever processes are still running. The DNS proxy is awaited without a
        /// limit and the redirector for up to 5 s per call. Errors are logged, not thrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (Pipe != null)
                {
                    Pipe?.Stop();
                    Pipe.ClientConnectedEvent -= Pipe_ClientConnectedEvent;
                    Pipe.ClientDisconnectedEvent -= Pipe_ClientDisconnectedEvent;
                    Pipe.MessageReceivedEvent -= Pipe_MessageReceivedEvent;
                    Instance.ErrorDataReceived -= Instance_ErrorDataReceived;
                }

                System.Threading.Thread.Sleep(1000);

                if (Instance != null && Instance.HasExited == false)
                {
                    Instance.Kill();
                }

                if (DnsInstance != null && DnsInstance.HasExited == false)
                {
                    DnsInstance.Kill();
                }

                DnsInstance?.WaitForExit();
                Instance?.WaitForExit(5000);
                Instance?.WaitForExit(5000);
            }
            catch(Exception e)
            {
                Log.Logger.Error(e,MethodInfo.GetCurrentMethod().Name);
            }
        }
    }
}
