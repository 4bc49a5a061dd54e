/*
 * A single shared TCP server that accepts desktop clients and sends them text by connection id.
 * StartSocket binds and listens once, and a background thread accepts connections. Each connection
 * gets the next number from a counter, is stored in clients, has its remote address recorded in
 * Session.Instance.DictionaeryIps, and gets its own background thread that reads until the
 * connection ends. Remove clears the entry from both dictionaries and closes the socket; it is
 * reached from the reader thread or from a failed send. SendMessage writes UTF-8 bytes with no
 * framing or delimiter.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SYLERO.CarManager.ServiceHost.Common.Helpers
{
    /// <summary>
    /// 向桌面客户端推送变更通知的 TCP 服务端
    /// </summary>
    public class SocketServerHelper
    {
        private static readonly SocketServerHelper instance = new SocketServerHelper();
        private readonly ConcurrentDictionary<int, Socket> clients = new ConcurrentDictionary<int, Socket>();
        private Socket listener;
        private int lastId;

        public static SocketServerHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 开始监听；已在监听时不再重复启动。配置了 SocketAddress 时在该地址上监听，否则在传入的地址上监听
        /// </summary>
        public void StartSocket(string ip, int port)
        {
            // Locking on clients ensures concurrent calls start at most one listener. A configured
            // SocketAddress overrides ip, and an address that fails to parse throws before
            // listener is set.
            lock (clients)
            {
                if (listener != null)
                {
                    return;
                }
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                string address = CommonHelper.Instance.GetServiceConfig("SocketAddress");
                socket.Bind(new IPEndPoint(IPAddress.Parse(string.IsNullOrEmpty(address) ? ip : address), port));
                socket.Listen(100);
                listener = socket;
                new Thread(Accept) { IsBackground = true }.Start();
            }
        }

        private void Accept()
        {
            while (true)
            {
                Socket client;
                try
                {
                    // A SocketException from Accept ends the accept loop for good; other
                    // exceptions are not caught here.
                    client = listener.Accept();
                }
                catch (SocketException)
                {
                    return;
                }
                // Ids start at 1 and increase by one for each accepted connection.
                int id = Interlocked.Increment(ref lastId);
                clients[id] = client;
                Session.Instance.DictionaeryIps[id] = ((IPEndPoint)client.RemoteEndPoint).Address.ToString();
                new Thread(() => Receive(id, client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// 客户端不发送业务数据；读到连接关闭即移除该客户端
        /// </summary>
        private void Receive(int id, Socket client)
        {
            var buffer = new byte[1024];
            try
            {
                // Received bytes are discarded; a return of 0 means the peer has closed the
                // connection.
                while (client.Receive(buffer) > 0)
                {
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Remove(id);
        }

        private void Remove(int id)
        {
            Socket client;
            string ip;
            Session.Instance.DictionaeryIps.TryRemove(id, out ip);
            if (clients.TryRemove(id, out client))
            {
                client.Close();
            }
        }

        public void SendMessage(string message, int id)
        {
            Socket client;
            if (!clients.TryGetValue(id, out client))
            {
                return;
            }
            try
            {
                client.Send(Encoding.UTF8.GetBytes(message));
            }
            catch (SocketException)
            {
                Remove(id);
            }
        }
    }
}
