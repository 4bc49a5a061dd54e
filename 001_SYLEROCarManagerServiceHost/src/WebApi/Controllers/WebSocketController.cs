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
         [HttpGet]
        public HttpResponseMessage GetConnect()
        {
            HttpContext.Current.AcceptWebSocketRequest(ProcessRequest);
            return Request.CreateResponse(HttpStatusCode.SwitchingProtocols);
        }
        static List<WebSocket> _sockets = new List<WebSocket>();

        private async Task ProcessRequest(AspNetWebSocketContext context)
        {
            try
            {
                WebSocket socket = context.WebSocket;
                lock (_sockets)
                {
                    _sockets.Add(socket);
                }
                while (true)
                {
                    ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024]);
                    WebSocketReceiveResult receivedResult = await socket.ReceiveAsync(buffer, System.Threading.CancellationToken.None);
                    if (receivedResult.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.Empty, string.Empty, System.Threading.CancellationToken.None);
                        lock (_sockets)
                        {
                            _sockets.Remove(socket);
                        }
                        return;
                    }
                    if (socket.State == WebSocketState.Open)
                    {
                        string userMessage = Encoding.UTF8.GetString(buffer.Array, 0, receivedResult.Count);
                        byte[] sendBytes = Encoding.UTF8.GetBytes(userMessage);
                        ArraySegment<byte> sendBuffer = new ArraySegment<byte>(sendBytes);
                        List<WebSocket> targets;
                        lock (_sockets)
                        {
                            targets = _sockets.ToList();
                        }
                        foreach (WebSocket item in targets)
                        {
                            if (item != socket && item.State == WebSocketState.Open)
                                await item.SendAsync(sendBuffer, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, ex.Message, ex);
            }
        }
    }
}
