// Part of the results-service replacement: answers SNTP requests on a UDP port with this machine's time,
// for the app's network-time check.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ResultsService
{
    public sealed class NtpResponder : IDisposable
    {
        readonly UdpClient udp;
        readonly CancellationTokenSource stop = new CancellationTokenSource();

        public NtpResponder(int port)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _ = Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        async Task Serve()
        {
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try
                {
                    request = await udp.ReceiveAsync(stop.Token);
                }
                catch (Exception) when (stop.IsCancellationRequested)
                {
                    return;
                }
                if (request.Buffer.Length < 48)
                    continue;
                var answer = new byte[48];
                // Leap indicator 0, version 3, mode 4 (server), stratum 1.
                answer[0] = 0x1C;
                answer[1] = 1;
                // The client's transmit time becomes the originate time.
                Array.Copy(request.Buffer, 40, answer, 24, 8);
                var now = Timestamp(DateTime.UtcNow);
                Array.Copy(now, 0, answer, 32, 8);
                // Receive and transmit times here are one instant, and the reference identifier
                // and reference timestamp stay zero, unlike an SNTP server under RFC 4330, which
                // stamps when the request arrived and names its reference for stratum 1.
                Array.Copy(now, 0, answer, 40, 8);
                await udp.SendAsync(answer, answer.Length, request.RemoteEndPoint);
            }
        }

        /// <summary>
        /// Seconds and fraction since 1900-01-01, big-endian.
        /// </summary>
        static byte[] Timestamp(DateTime utc)
        {
            var ticks = (utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            var seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            var fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
            var bytes = new byte[8];
            for (var i = 0; i < 4; i++)
            {
                bytes[3 - i] = (byte)(seconds >> (8 * i));
                bytes[7 - i] = (byte)(fraction >> (8 * i));
            }
            return bytes;
        }

        public void Dispose()
        {
            stop.Cancel();
            udp.Dispose();
        }
    }
}
