using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace accelerlib
{
    public static class NetworkHelper
    {
        /// <summary>
        /// The first port from start up that no TCP listener, TCP connection or UDP listener of
        /// this machine uses; -1 when none is left.
        /// </summary>
        public static int GetAvailablePort(int start)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            var used = properties.GetActiveTcpListeners().Select(x => x.Port)
                .Concat(properties.GetActiveTcpConnections().Select(x => x.LocalEndPoint.Port))
                .Concat(properties.GetActiveUdpListeners().Select(x => x.Port))
                .ToHashSet();
            for (int port = Math.Max(start, 1); port <= IPEndPoint.MaxPort; port++)
            {
                if (!used.Contains(port))
                    return port;
            }
            return -1;
        }

        /// <summary>
        /// True when a TCP connection to host:port succeeds within timeoutMs.
        /// </summary>
        public static async Task<bool> IsTcpPortOpen(string host, int port, int timeoutMs)
        {
            try
            {
                using TcpClient client = new();
                using CancellationTokenSource cts = new(timeoutMs);
                await client.ConnectAsync(host, port, cts.Token).ConfigureAwait(false);
                return client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when a network is up and the host name resolves.
        /// </summary>
        public static bool CheckNetworkAvailable(string host)
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable() && Dns.GetHostAddresses(host).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the host answers an ICMP echo within a second.
        /// </summary>
        public static bool CheckIcmp(string host)
        {
            try
            {
                using Ping ping = new();
                return ping.Send(host, 1000).Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
