/*
 * Relays messages between WebSocket clients. GetConnect hands each upgrade request to
 * ProcessRequest, which registers the socket in a shared static list, reads whole messages and
 * forwards each one to every other open socket. The static _sockets list is shared by all
 * connections and guarded by lock, while _sendLocks holds one SemaphoreSlim per target socket. A
 * socket leaves both collections when its client sends a close frame or when receiving or closing
 * throws.
 */
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.WebSockets;

namespace SYLERO.CarManager.ServiceHost.WebApi.Controllers
{
    public class WebSocketController : ApiController
    {
         /// <summary>
         /// Registers ProcessRequest as the handler and answers 101 Switching Protocols; ASP.NET
         /// runs the handler once the handshake completes.
         /// </summary>
         [HttpGet]
        public HttpResponseMessage GetConnect()
        {
            HttpContext.Current.AcceptWebSocketRequest(ProcessRequest);
            return Request.CreateResponse(HttpStatusCode.SwitchingProtocols);
        }
        /// <summary>
        /// Shared across all connections and every thread serving them, so each read or write of it
        /// happens inside lock (_sockets).
        /// </summary>
        static List<WebSocket> _sockets = new List<WebSocket>();
        // One send at a time on each socket; sends to different sockets don't wait on each other.
        static System.Collections.Concurrent.ConcurrentDictionary<WebSocket, System.Threading.SemaphoreSlim> _sendLocks =
            new System.Collections.Concurrent.ConcurrentDictionary<WebSocket, System.Threading.SemaphoreSlim>();

        private async Task ProcessRequest(AspNetWebSocketContext context)
        {
            WebSocket socket = context.WebSocket;
            try
            {
                lock (_sockets)
                {
                    _sockets.Add(socket);
                }
                while (true)
                {
                    // A message longer than the buffer arrives over several ReceiveAsync calls,
                    // and the inner loop appends each chunk until EndOfMessage. For example, a
                    // 2500-byte message can be read as 1024 + 1024 + 452 bytes.
                    ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024]);
                    WebSocketReceiveResult receivedResult = await socket.ReceiveAsync(buffer, System.Threading.CancellationToken.None);
                    List<byte> received = new List<byte>(buffer.Array.Take(receivedResult.Count));
                    // Also stops on a close frame so the close branch below handles it instead of
                    // waiting for more data.
                    while (!receivedResult.EndOfMessage && receivedResult.MessageType != WebSocketMessageType.Close)
                    {
                        receivedResult = await socket.ReceiveAsync(buffer, System.Threading.CancellationToken.None);
                        received.AddRange(buffer.Array.Take(receivedResult.Count));
                    }
                    if (receivedResult.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.Empty, string.Empty, System.Threading.CancellationToken.None);
                        lock (_sockets)
                        {
                            _sockets.Remove(socket);
                        }
                        System.Threading.SemaphoreSlim removedLock;
                        _sendLocks.TryRemove(socket, out removedLock);
                        return;
                    }
                    // The bytes are decoded and re-encoded as UTF-8 and always sent as one Text
                    // frame, whatever frame type the incoming message used.
                    if (socket.State == WebSocketState.Open)
                    {
                        string userMessage = Encoding.UTF8.GetString(received.ToArray());
                        byte[] sendBytes = Encoding.UTF8.GetBytes(userMessage);
                        ArraySegment<byte> sendBuffer = new ArraySegment<byte>(sendBytes);
                        List<WebSocket> targets;
                        // Copies the list under the lock so the awaited sends run outside it;
                        // sockets added or removed during the loop do not change this round's
                        // targets.
                        lock (_sockets)
                        {
                            targets = _sockets.ToList();
                        }
                        // Targets are awaited one after another, so a slow recipient delays
                        // delivery of this message to the rest.
                        foreach (WebSocket item in targets)
                        {
                            if (item != socket && item.State == WebSocketState.Open)
                            {
                                // The per-socket semaphore stops two connections relaying at the
                                // same moment from sending on the same socket at once. A failed
                                // send is logged, the semaphore is still released, and the loop
                                // moves on to the next target.
                                var sendLock = _sendLocks.GetOrAdd(item, _ => new System.Threading.SemaphoreSlim(1, 1));
                                await sendLock.WaitAsync();
                                try
                                {
                                    await item.SendAsync(sendBuffer, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteLog(LogLevelEnum.Error, ex.Message, ex);
                                }
                                finally
                                {
                                    sendLock.Release();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A receive or close failure ends this connection's loop; dropping the socket and
                // its lock entry means later broadcasts skip it.
                LogHelper.WriteLog(LogLevelEnum.Error, ex.Message, ex);
                lock (_sockets)
                {
                    _sockets.Remove(socket);
                }
                System.Threading.SemaphoreSlim removedLock;
                _sendLocks.TryRemove(socket, out removedLock);
            }
        }
    }
}
