// Stand-in for Shadowsocks.Controller.ShadowsocksController of the shadowsocks fork the client uses
// in web mode. It opens a local SOCKS5 listener on configuration.localPort and relays each
// connection through Debian's ss-local (started on an internal port) to configs[0], counting the
// bytes in and out, and raises DomainRelayEvent for CONNECT domains that match the site rules.
// It does not set the system proxy and ignores the extra header (zmHead).
using shadowsocks_cssharp;
using Shadowsocks.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Shadowsocks.Controller
{
    public class ShadowsocksController
    {
        private long _inbound;
        private long _outbound;
        private TcpListener _listener;
        private Process _local;
        private int _localPort;
        private Pacbuilder _pac;

        public long InboundCounter => Interlocked.Read(ref _inbound);
        public long OutboundCounter => Interlocked.Read(ref _outbound);

        public event Action<string> DomainRelayEvent;

        public void Start(Configuration configuration, Pacbuilder pac, string zmHead)
        {
            Stop();
            var server = configuration.configs[0];
            _pac = pac;
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _localPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var info = new ProcessStartInfo("ss-local")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var arg in new[] { "-s", server.server, "-p", server.server_port.ToString(), "-k", server.password,
                         "-m", server.method, "-b", "127.0.0.1", "-l", _localPort.ToString() })
            {
                info.ArgumentList.Add(arg);
            }
            if (!string.IsNullOrWhiteSpace(server.plugin))
            {
                info.ArgumentList.Add("--plugin");
                info.ArgumentList.Add(server.plugin);
                info.ArgumentList.Add("--plugin-opts");
                info.ArgumentList.Add(server.plugin_opts ?? "");
            }
            _local = new Process() { StartInfo = info };
            _local.OutputDataReceived += (s, e) => Logging.Log(e.Data, LogLevel.INFO);
            _local.ErrorDataReceived += (s, e) => Logging.Log(e.Data, LogLevel.INFO);
            _local.Start();
            _local.BeginOutputReadLine();
            _local.BeginErrorReadLine();
            if (!WaitListening(_localPort, 5000))
            {
                Stop();
                throw new IOException("ss-local did not start");
            }

            _listener = new TcpListener(IPAddress.Loopback, configuration.localPort);
            _listener.Start();
            var listener = _listener;
            Task.Run(() => Accept(listener));
            Logging.Log("local proxy at 127.0.0.1:" + configuration.localPort, LogLevel.INFO);
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            if (_local != null)
            {
                try
                {
                    if (!_local.HasExited)
                    {
                        _local.Kill();
                        _local.WaitForExit(5000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
                _local = null;
            }
        }

        private static bool WaitListening(int port, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                try
                {
                    using (var probe = new TcpClient())
                    {
                        probe.Connect(IPAddress.Loopback, port);
                        return true;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            return false;
        }

        private async Task Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Relay(client, _localPort));
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        /// <summary>
        /// Passes the SOCKS5 greeting and request on to ss-local, reading the requested domain on
        /// the way, then pumps the bytes both ways.
        /// </summary>
        private async Task Relay(TcpClient client, int port)
        {
            try
            {
                using (client)
                using (var upstream = new TcpClient())
                {
                    await upstream.ConnectAsync(IPAddress.Loopback, port);
                    var c = client.GetStream();
                    var u = upstream.GetStream();

                    var greeting = await Read(c, 2);
                    await u.WriteAsync(greeting);
                    await u.WriteAsync(await Read(c, greeting[1]));
                    await c.WriteAsync(await Read(u, 2));

                    var request = await Read(c, 4);
                    await u.WriteAsync(request);
                    byte[] address;
                    if (request[3] == 3)
                    {
                        var length = await Read(c, 1);
                        var domain = await Read(c, length[0]);
                        address = new byte[1 + domain.Length];
                        address[0] = length[0];
                        domain.CopyTo(address, 1);
                        var name = Encoding.ASCII.GetString(domain);
                        if (_pac != null && _pac.IsMatch(name))
                        {
                            DomainRelayEvent?.Invoke(name);
                        }
                    }
                    else
                    {
                        address = await Read(c, request[3] == 4 ? 16 : 4);
                    }
                    await u.WriteAsync(address);
                    await u.WriteAsync(await Read(c, 2));

                    await Task.WhenAny(Pump(c, u, true), Pump(u, c, false));
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex.Message, LogLevel.DEBUG);
            }
        }

        private static async Task<byte[]> Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            await stream.ReadExactlyAsync(buffer);
            return buffer;
        }

        private async Task Pump(Stream from, Stream to, bool outbound)
        {
            var buffer = new byte[8192];
            int read;
            while ((read = await from.ReadAsync(buffer)) > 0)
            {
                await to.WriteAsync(buffer.AsMemory(0, read));
                if (outbound)
                    Interlocked.Add(ref _outbound, read);
                else
                    Interlocked.Add(ref _inbound, read);
            }
        }
    }
}
