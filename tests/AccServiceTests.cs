using accelerlib.NetService.Model;
using accservice.AcceleService;
using accservice.AcceleService.Common;
using accservice.AcceleService.Controller;
using accservice.AcceleService.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace tests
{
    /// <summary>
    /// The acceleration backends against their stand-ins (stubs/opproxy, opredirector, opns,
    /// Shadowsocks, ophelper), with ss-server as the node and an echo server as the game server,
    /// all on 127.0.0.1.
    /// </summary>
    public class AccServiceTests : IDisposable
    {
        private const string Method = "aes-256-gcm";
        private const string Password = "node-password-longer-than-16";
        private const string FilterLog = "logs/opfilter.log";

        private readonly TcpListener echo = new TcpListener(IPAddress.Loopback, 0);
        private readonly Process ssServer;
        private readonly int nodePort = BackendFixture.FreePort();

        public AccServiceTests()
        {
            foreach (var stub in new[] { "opproxy.exe", "opns.exe", "opredirector.exe" })
                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(stub, (UnixFileMode)0b111_101_101);
            AcceleServiceConfig.Instance.ProxyExe = Path.GetFullPath("opproxy.exe");
            if (File.Exists(FilterLog)) File.Delete(FilterLog);

            echo.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var client = await echo.AcceptTcpClientAsync();
                    _ = Task.Run(async () =>
                    {
                        using (client)
                            await client.GetStream().CopyToAsync(client.GetStream());
                    });
                }
            });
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
                Assert.True(WaitFor(() => flows.Any(x => x.ProcessOutBytes >= 4 && x.ProcessInBytes >= 4)));

                service.NFController.SetLimit("dl.exe\r\n", 512);
                var modifier = JObject.Parse(WaitForLine(1));
                Assert.Equal((int)PipStatus.Modifier, (int)modifier["status"]);
                Assert.Equal("dl.exe", (string)modifier["limit_processnames"]);

                stopped = service.Stop();
                Assert.True(service.NFController.Instance.WaitForExit(5000));
                Assert.True(service.SSController.GameInstance.WaitForExit(5000));
                Assert.True(WaitFor(() => !IsOpen(local) && !IsOpen((int)start["tcpport"])));
            }
            finally
            {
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
                long inBefore = hook.GetInFlow(), outBefore = hook.GetOutFlow();
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    var s = client.GetStream();
                    s.Write(new byte[] { 5, 1, 0 });
                    s.ReadExactly(new byte[2]);
                    s.Write(new byte[] { 5, 1, 0, 1, 127, 0, 0, 1, (byte)(EchoPort >> 8), (byte)EchoPort });
                    var reply = new byte[10];
                    s.ReadExactly(reply);
                    Assert.Equal(0, reply[1]);
                    Assert.Equal("hello", RoundTrip(s, "hello"));
                }
                Assert.True(WaitFor(() => hook.GetInFlow() > inBefore && hook.GetOutFlow() > outBefore));

                hook.Stop();
                Assert.False(IsOpen(port));
            }
            finally
            {
                hook.Stop();
            }
        }

        [Fact]
        public void StartNF_WithDnsUpstreams_WritesDnsYmlAndSendsLocalDnsServer()
        {
            File.Delete("dns.yml");
            var nf = new NFController();
            try
            {
                var cfg = new NetFilterConfig
                {
                    ProxyProcess = "game.exe",
                    BypassDns = false,
                    RemoteDns = "127.0.0.2",
                    DnsConfig = new OPDnsProxyConfig { UPStreams = "udp://127.0.0.1:5353\r\ntcp://127.0.0.1:5353\r\n", IsCache = 1 },
                };

                Assert.Equal(NetFilterStatus.OK, nf.StartNF(cfg));

                Assert.True(nf.LoclDnsServiceOpen);
                var yml = File.ReadAllLines("dns.yml");
                Assert.Contains("- udp://127.0.0.1:5353", yml);
                Assert.Contains("- tcp://127.0.0.1:5353", yml);
                var start = JObject.Parse(WaitForLine(0));
                Assert.Equal("127.0.0.1", (string)start["dns_server"]);
                Assert.False((bool)start["bypass_dns"]);
            }
            finally
            {
                nf.Stop();
            }
            Assert.True(nf.DnsInstance.HasExited);
        }

        [Fact]
        public void SetAclFile_SortsGameAclLinesIntoSections()
        {
            var path = Path.GetFullPath("sort-test.acl");

            new NetFilterConfig(acl: "dl:download.test\r\nsi:login.test\r\n10.0.0.0/8\r\n\r\nfe80::1\n").SetAclFile(path);

            Assert.Equal(new[] { "[proxy_list]", "0.0.0.0/0", "[bypass_list]", "10.0.0.0/8", "fe80::1", "[dl_list]", "download.test", "[si_list]", "login.test" },
                File.ReadAllLines(path));
        }

        private static string RoundTrip(NetworkStream stream, string text)
        {
            var data = System.Text.Encoding.ASCII.GetBytes(text);
            stream.Write(data);
            var back = new byte[data.Length];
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
            WaitFor(() => (line = File.Exists(FilterLog) ? File.ReadLines(FilterLog).ElementAtOrDefault(n) : null) != null);
            return line;
        }

        private static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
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
