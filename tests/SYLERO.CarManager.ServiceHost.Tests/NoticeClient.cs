/*
 * Connects a raw TCP client to the service's socket server and keeps the UTF-8 text it is sent, so
 * a test can wait for a given notice. The constructor connects to the configured SocketAddress at
 * Port plus one and waits until the server has registered the connection; Expect then reads until
 * the notice shows up and drops the text up to it.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    /// <summary>
    /// A desktop client on the program's socket server, reading the notices it is sent.
    /// </summary>
    public class NoticeClient : IDisposable
    {
        private readonly TcpClient client = new TcpClient();
        private readonly StringBuilder received = new StringBuilder();

        public NoticeClient()
        {
            TestServer.Get("api/Device/GetAllDeviceTypes?token=");
            int port = int.Parse(CommonHelper.Instance.GetServiceConfig("Port")) + 1;
            var address = IPAddress.Parse(CommonHelper.Instance.GetServiceConfig("SocketAddress"));
            var before = Session.Instance.DictionaeryIps.Keys.ToList();
            client.Connect(address, port);
            // Polls for a new key in DictionaeryIps, for at most 100 × 50 ms = 5 s, so that the
            // server knows the client before a test sends anything.
            for (int i = 0; i < 100 && !Session.Instance.DictionaeryIps.Keys.Except(before).Any(); i++)
            {
                Thread.Sleep(50);
            }
            // With a 5000 ms timeout, a Read that gets nothing throws instead of hanging, and the
            // test fails.
            client.ReceiveTimeout = 5000;
        }

        /// <summary>
        /// Reads until the notice has come (notices may arrive joined in one read).
        /// </summary>
        public void Expect(string notice)
        {
            var buffer = new byte[256];
            while (!received.ToString().Contains(notice))
            {
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                Assert.True(read > 0, "no notice " + notice);
                received.Append(Encoding.UTF8.GetString(buffer, 0, read));
            }
            // Drops all text up to and including the notice, so a later Expect for the same notice
            // needs a new copy; text that came after it stays buffered.
            received.Remove(0, received.ToString().IndexOf(notice) + notice.Length);
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
