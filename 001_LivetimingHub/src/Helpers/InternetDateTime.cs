using System;
using System.Net;
using System.Net.Sockets;

namespace LivetimingHub.Helpers
{
    public static class InternetDateTime
    {
        /// <summary>
        /// The SNTP server as host:port; the setting LTM_NTP_SERVER names another.
        /// </summary>
        public static string NtpServer => Environment.GetEnvironmentVariable("LTM_NTP_SERVER") ?? "pool.ntp.org:123";

        /// <summary>
        /// Asks the SNTP server for the time and gives it in UTC. Throws when the server does not answer.
        /// </summary>
        public static DateTime GetNetworkTime()
        {
            var server = NtpServer.Split(':');
            var ntpData = new byte[48];
            // Leap indicator 0, version 3, mode 3 (client).
            ntpData[0] = 0x1B;
            var addresses = Dns.GetHostEntry(server[0]).AddressList;
            var endPoint = new IPEndPoint(addresses[0], server.Length > 1 ? int.Parse(server[1]) : 123);
            using (var socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.ReceiveTimeout = 3000;
                socket.Connect(endPoint);
                socket.Send(ntpData);
                socket.Receive(ntpData);
            }
            // The transmit timestamp: seconds and fraction since 1900-01-01, big-endian, at byte 40.
            ulong seconds = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | ntpData[43];
            ulong fraction = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | ntpData[47];
            var milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000L;
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        }
    }
}
