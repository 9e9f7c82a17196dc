using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace accelerlib
{
    /// <summary>
    /// Latency of a node, by ICMP echo or by timing a TCP connect.
    /// </summary>
    public class PingHelper
    {
        /// <summary>
        /// Probes ip count times, interval ms apart, each within timeout ms; Item1 is the ip, Item2
        /// the average of the answered probes in ms, -1 when none answered. TCP connects to port,
        /// or to defPort when port is not a number.
        /// </summary>
        public Tuple<string, long> GetAveragePing(string ip, string defPort, string port, int count, int interval, int timeout, PingProtocol protocol)
        {
            if (!int.TryParse(port, out int tcpPort) && !int.TryParse(defPort, out tcpPort))
                tcpPort = 80;
            long total = 0;
            int answered = 0;
            for (int i = 0; i < Math.Max(count, 1); i++)
            {
                if (i > 0 && interval > 0)
                    Thread.Sleep(interval);
                long delay = protocol == PingProtocol.icmp ? Icmp(ip, timeout) : Tcp(ip, tcpPort, timeout);
                if (delay >= 0)
                {
                    total += delay;
                    answered++;
                }
            }
            return Tuple.Create(ip, answered == 0 ? -1L : total / answered);
        }

        static long Icmp(string ip, int timeout)
        {
            try
            {
                using Ping ping = new();
                PingReply reply = ping.Send(ip, timeout);
                return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        static long Tcp(string ip, int port, int timeout)
        {
            try
            {
                using TcpClient client = new();
                Stopwatch watch = Stopwatch.StartNew();
                if (!client.ConnectAsync(ip, port).Wait(timeout))
                    return -1;
                return watch.ElapsedMilliseconds;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
