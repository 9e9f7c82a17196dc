using accelerlib;
using accelerlib.NetService.Model;
using accelerlib.OpLog.Model;
using accservice.AcceleService;
using accservice.AcceleService.Common;
using accservice.AcceleService.Controller;
using accservice.AcceleService.Model;
using accservice.Model.Enum;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using welrario.Model;
using welrario.Model.Enum;
using welrario.MVVM;

namespace tests
{
    /// <summary>
    /// The acceleration backends against their stand-ins (stubs/opproxy, opredirector, opns,
    /// Shadowsocks, ophelper), with ss-server as the node and an echo server as the game server,
    /// all on 127.0.0.1; the client's acceleration view model posts to the back-end stand-in.
    /// </summary>
    [Collection("backend")]
    public class AccServiceTests : IDisposable
    {
        /// <summary>
        /// The node is started with this method and password, and Node() hands the same pair to
        /// each client, so the two must stay in step.
        /// </summary>
        private const string Method = "aes-256-gcm";
        private const string Password = "node-password-longer-than-16";
        private const string FilterLog = "logs/opfilter.log";

        private readonly TcpListener echo = new TcpListener(IPAddress.Loopback, 0);
        private readonly Process ssServer;
        private readonly int nodePort = BackendFixture.FreePort();
        private readonly backend.BackendServer server;

        /// <summary>
        /// Tests in the "backend" collection share BackendFixture and run one at a time, because
        /// they share free ports, logs/opfilter.log, dns.yml and a process-wide environment
        /// variable.
        /// </summary>
        public AccServiceTests(BackendFixture fixture)
        {
            server = fixture.Server;
            foreach (var stub in new[] { "opproxy.exe", "opns.exe", "opredirector.exe" })
                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(stub, (UnixFileMode)0b111_101_101);
            AcceleServiceConfig.Instance.ProxyExe = Path.GetFullPath("opproxy.exe");
            if (File.Exists(FilterLog)) File.Delete(FilterLog);

            Serve(echo, s => s.CopyToAsync(s));
            Environment.SetEnvironmentVariable("OPREDIR_TARGET", "127.0.0.1:" + EchoPort);

            ssServer = new Process
            {
                StartInfo = new ProcessStartInfo("ss-server", $"-s 127.0.0.1 -p {nodePort} -k {Password} -m {Method} -u")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                }
            };
            ssServer.Start();
            // Reading both redirected streams keeps them drained, so ss-server never blocks on a
            // full pipe.
            ssServer.BeginOutputReadLine();
            ssServer.BeginErrorReadLine();
            Assert.True(WaitFor(() => IsOpen(nodePort)), "ss-server did not start");
        }

        public void Dispose()
        {
            ssServer.Kill();
            ssServer.WaitForExit(5000);
            echo.Stop();
        }

        private int EchoPort => ((IPEndPoint)echo.LocalEndpoint).Port;

        private LocalConfig Node(int localPort) => new LocalConfig
        {
            Local = "127.0.0.1",
            Local_Port = localPort,
            IP = "127.0.0.1",
            Port = nodePort,
            Method = Method,
            Password = Password,
        };

        [Fact]
        public void WfpStart_RelaysGameTrafficReportsFlowAndStopEndsHelpers()
        {
            int local = BackendFixture.FreePort();
            var flows = new ConcurrentQueue<GameFlowInfo>();
            EventHandler<GameFlowEventArgs> onFlow = (s, e) => flows.Enqueue(e.GameFlowInfo);
            NFController.GameFlowEvent += onFlow;
            var service = new NetFilterAccService();
            bool stopped = false;
            try
            {
                // Names are CRLF-separated and mixed in case; the start message must carry them
                // lowercased and joined by commas.
                var cfg = new NetFilterConfig(Node(local)) { ProxyProcess = "Game.exe\r\nlauncher.exe", LocalRedirectorAddress = "127.0.0.1:" + local, IsNodelay = true };
                var status = service.Start(cfg);

                Assert.True(status.IsStart);
                Assert.Equal(NetFilterStatus.OK, status.Status);
                var start = JObject.Parse(WaitForLine(0));
                Assert.Equal("game.exe,launcher.exe", (string)start["processnames"]);
                Assert.Equal("127.0.0.1:" + local, (string)start["address"]);

                // the game's connection, taken by the redirector, goes through opproxy and the node
                using (var game = new TcpClient("127.0.0.1", (int)start["tcpport"]))
                    Assert.Equal("ping", RoundTrip(game.GetStream(), "ping"));
                // Four bytes of "ping" each way give the lower bound on both counters.
                Assert.True(WaitFor(() => flows.Any(x => x.ProcessOutBytes >= 4 && x.ProcessInBytes >= 4)));

                // The trailing CRLF must not leave an empty name; this change is the redirector's
                // second message.
                service.NFController.SetLimit("dl.exe\r\n", 512);
                var modifier = JObject.Parse(WaitForLine(1));
                Assert.Equal((int)PipStatus.Modifier, (int)modifier["status"]);
                Assert.Equal("dl.exe", (string)modifier["limit_processnames"]);

                // Kept so the finally block stops the service only when the test failed before
                // this line.
                stopped = service.Stop();
                Assert.True(service.NFController.Instance.WaitForExit(5000));
                Assert.True(service.SSController.GameInstance.WaitForExit(5000));
                Assert.True(WaitFor(() => !IsOpen(local) && !IsOpen((int)start["tcpport"])));
            }
            finally
            {
                // The event is static, so this handler is removed to keep later tests' flows out
                // of this queue.
                NFController.GameFlowEvent -= onFlow;
                if (!stopped) service.Stop();
            }
        }

        [Fact]
        public void SSController_ProxyAnsweringUsage_ReturnsFalse()
        {
            var ss = new SSController();
            var watch = Stopwatch.StartNew();

            // an ACL path with a space reaches opproxy as a stray argument
            Assert.False(ss.Start(Node(BackendFixture.FreePort()), null, "my game.acl"));

            Assert.Equal(AppState.Stopped, ss.State);
            // Start must fail fast when opproxy exits on a usage error, and not wait out a
            // timeout.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void WebHookStart_RelaysSocksThroughNodeAndCountsFlow()
        {
            var hook = new WebHook();
            try
            {
                var status = hook.Start(new WebHookConfig("127.0.0.1", nodePort, Method, Password, "site.test\r\n"));

                Assert.True(status.IsStart);
                int port = hook.CurrentConfig.localPort;
                Assert.True(port >= 19871);
                // Counters are compared with their values before the relay, not with zero.
                long inBefore = hook.GetInFlow(), outBefore = hook.GetOutFlow();
                Assert.Equal("hello", SocksEcho(port, "hello"));
                Assert.True(WaitFor(() => hook.GetInFlow() > inBefore && hook.GetOutFlow() > outBefore));

                hook.Stop();
                Assert.False(IsOpen(port));
            }
            finally
            {
                // This runs again after the Stop in the try block, so Stop must accept a hook that
                // is already stopped.
                hook.Stop();
            }
        }

        /// <summary>
        /// Two WEB sessions in one run: each shows, every second, and posts at its stop only the
        /// bytes it relayed, though the local proxy's counters run on across sessions.
        /// </summary>
        [Fact]
        public void WebSessions_ShowEverySecondAndPostOnlyTheirOwnTraffic()
        {
            var vm = new OPAccServiceViewModel();
            var node = new GameNodeInfo { ID = 1, IP = "127.0.0.1", Port = nodePort, Key = Password };
            try
            {
                // The second session relays nothing, so its totals must be zero even though the
                // proxy's counters still hold "hello".
                foreach (var (id, text) in new[] { ("web-1", "hello"), ("web-2", "") })
                {
                    // Looked up before Start, since the local proxy is expected to take the first
                    // free port from 19871.
                    int port = NetworkHelper.GetAvailablePort(19871);
                    try
                    {
                        vm.Start(new OPGameInfo { ID = id }, new BIGameAccImportInfo(), node, new AccModeEntity { Type = AccModeType.WEB }, "area");
                    }
                    catch (FileNotFoundException e) when (e.FileName.StartsWith("PresentationFramework,"))
                    {
                        // "my games" (LocalGameViewModel) needs WPF, which is not here
                    }
                    Assert.Equal(AccStatus.RUNNING, vm.GameAccStatus);
                    if (text != "") Assert.Equal(text, SocksEcho(port, text));

                    // Longer than the one-second refresh, so the shown flow includes this
                    // session's traffic.
                    Thread.Sleep(1500);
                    var shown = vm.CurrentGameFlowInfo;
                    Assert.Equal(text.Length, shown.TotalOutBytes);
                    Assert.True(text == "" ? shown.TotalInBytes == 0 : shown.TotalInBytes >= text.Length);
                    vm.Stop(new BIGameAccImportInfo());
                    JsonNode posted = null;
                    // Each posted batch holds an "events" array whose "params" is a JSON string,
                    // so it is parsed twice; matching on game_id keeps web-1's event from being
                    // read as web-2's.
                    Assert.True(WaitFor(() => (posted = server.Events.SelectMany(b => b["events"].AsArray()).Where(e => (string)e["event"] == "game_flow_event")
                        .Select(e => JsonNode.Parse((string)e["params"])).FirstOrDefault(p => (string)p["game_id"] == id)) != null));
                    Assert.Equal(shown.GetTotalFlow(), (long)posted["total_traffic"]);
                }
            }
            finally
            {
                // The controller is static and outlives the view model, so it is stopped here for
                // later tests.
                WebHook.shadowsocksController.Stop();
            }
        }

        /// <summary>
        /// opns listens on 127.0.0.1:53 and answers from dns.yml's upstreams: here only the tcp://
        /// one answers, a DNS-over-TCP responder giving 127.0.0.9 for every name.
        /// </summary>
        [Fact]
        public void StartNF_WithDnsUpstreams_WritesDnsYmlSendsLocalDnsServerAndAnswersFromUpstream()
        {
            var upstream = new TcpListener(IPAddress.Loopback, 0);
            Serve(upstream, async s =>
            {
                var length = new byte[2];
                // With end of stream not thrown, a short read means the client closed, which ends
                // the loop.
                while (await s.ReadAtLeastAsync(length, 2, false) == 2)
                {
                    // DNS over TCP prefixes each message with a two-byte big-endian length.
                    var reply = new byte[length[0] << 8 | length[1]];
                    await s.ReadExactlyAsync(reply);
                    reply = reply.Concat(new byte[] { 0xc0, 12, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 127, 0, 0, 9 }).ToArray();
                    (reply[2], reply[3], reply[7]) = (0x81, 0x80, 1);
                    await s.WriteAsync(new byte[] { (byte)(reply.Length >> 8), (byte)reply.Length }.Concat(reply).ToArray());
                }
            });
            int port = ((IPEndPoint)upstream.LocalEndpoint).Port;
            // Deleting a missing file does not throw; this makes the checks below read only what
            // this start wrote.
            File.Delete("dns.yml");
            var nf = new NFController();
            try
            {
                var cfg = new NetFilterConfig
                {
                    ProxyProcess = "game.exe",
                    BypassDns = false,
                    RemoteDns = "127.0.0.2",
                    DnsConfig = new OPDnsProxyConfig { UPStreams = $"udp://127.0.0.1:{port}\r\ntcp://127.0.0.1:{port}\r\n", IsCache = 1 },
                };

                Assert.Equal(NetFilterStatus.OK, nf.StartNF(cfg));

                Assert.True(nf.LoclDnsServiceOpen);
                var yml = File.ReadAllLines("dns.yml");
                Assert.Contains($"- udp://127.0.0.1:{port}", yml);
                Assert.Contains($"- tcp://127.0.0.1:{port}", yml);
                var start = JObject.Parse(WaitForLine(0));
                // With upstreams set, the redirector is given the local DNS service and not
                // RemoteDns.
                Assert.Equal("127.0.0.1", (string)start["dns_server"]);
                Assert.False((bool)start["bypass_dns"]);

                // game.test A, asked again until the proxy has found its live upstream
                var query = new byte[] { 0x12, 0x34, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0, 4, 103, 97, 109, 101, 4, 116, 101, 115, 116, 0, 0, 1, 0, 1 };
                using var dns = new UdpClient("127.0.0.1", 53);
                // Each attempt times out in one second and is retried, since the proxy may first
                // try the silent UDP upstream.
                dns.Client.ReceiveTimeout = 1000;
                byte[] answer = null;
                Assert.True(WaitFor(() =>
                {
                    dns.Send(query);
                    try
                    {
                        IPEndPoint from = null;
                        answer = dns.Receive(ref from);
                        return true;
                    }
                    catch (SocketException)
                    {
                        return false;
                    }
                }));
                // The query ID must come back unchanged.
                Assert.Equal(new byte[] { 0x12, 0x34 }, answer[..2]);
                Assert.Equal(new byte[] { 127, 0, 0, 9 }, answer[^4..]);
            }
            finally
            {
                nf.Stop();
                upstream.Stop();
            }
            // Checked right after Stop, so Stop must wait for the DNS process to exit.
            Assert.True(nf.DnsInstance.HasExited);
        }

        [Fact]
        public void SetAclFile_SortsGameAclLinesIntoSections()
        {
            var path = Path.GetFullPath("sort-test.acl");

            // Prefixed lines go to their own sections, addresses go to bypass, the blank line is
            // dropped, and a bare LF ending is accepted.
            new NetFilterConfig(acl: "dl:download.test\r\nsi:login.test\r\n10.0.0.0/8\r\n\r\nfe80::1\n").SetAclFile(path);

            Assert.Equal(new[] { "[proxy_list]", "0.0.0.0/0", "[bypass_list]", "10.0.0.0/8", "fe80::1", "[dl_list]", "download.test", "[si_list]", "login.test" },
                File.ReadAllLines(path));
        }

        /// <summary>
        /// Starts listener and hands each connection's stream to handle on its own task.
        /// </summary>
        private static void Serve(TcpListener listener, Func<NetworkStream, Task> handle)
        {
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(async () =>
                    {
                        // The client is disposed when the handler returns, which closes the
                        // connection.
                        using (client)
                            await handle(client.GetStream());
                    });
                }
            });
        }

        /// <summary>
        /// Sends text to the echo server through the SOCKS5 proxy at port and reads it back.
        /// </summary>
        private string SocksEcho(int port, string text)
        {
            using var client = new TcpClient("127.0.0.1", port);
            var s = client.GetStream();
            s.Write(new byte[] { 5, 1, 0 });
            // This is the SOCKS5 greeting: version 5, one method, no authentication; the method
            // choice is read and not checked.
            s.ReadExactly(new byte[2]);
            s.Write(new byte[] { 5, 1, 0, 1, 127, 0, 0, 1, (byte)(EchoPort >> 8), (byte)EchoPort });
            var reply = new byte[10];
            // A CONNECT reply with an IPv4 bound address is 10 bytes; byte 1 is 0 on success.
            s.ReadExactly(reply);
            Assert.Equal(0, reply[1]);
            return RoundTrip(s, text);
        }

        private static string RoundTrip(NetworkStream stream, string text)
        {
            var data = System.Text.Encoding.ASCII.GetBytes(text);
            stream.Write(data);
            var back = new byte[data.Length];
            // A missing reply fails after five seconds and does not hang the test.
            stream.ReadTimeout = 5000;
            stream.ReadExactly(back);
            return System.Text.Encoding.ASCII.GetString(back);
        }

        /// <summary>
        /// The n-th message the redirector stand-in logged.
        /// </summary>
        private static string WaitForLine(int n)
        {
            string line = null;
            // The file may not exist yet. On timeout this returns null, and the caller's parse
            // then fails.
            WaitFor(() => (line = File.Exists(FilterLog) ? File.ReadLines(FilterLog).ElementAtOrDefault(n) : null) != null);
            return line;
        }

        private static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition runs at least once; false is returned only after more than
                // timeoutMs.
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        private static bool IsOpen(int port)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
