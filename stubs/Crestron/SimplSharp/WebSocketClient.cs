// Stand-in for the control system's SDK (Crestron.SimplSharp.CrestronWebSocketClient): a callback-style
// websocket client handed on to System.Net.WebSockets.ClientWebSocket.
using System;
using System.Net.WebSockets;
using System.Threading;

namespace Crestron.SimplSharp.CrestronWebSocketClient
{
    public class WebSocketClient
    {
        public enum WEBSOCKET_RESULT_CODES
        {
            WEBSOCKET_CLIENT_SUCCESS,
            WEBSOCKET_CLIENT_PENDING,
            WEBSOCKET_CLIENT_ERROR,
            WEBSOCKET_INVALID_STATE
        }

        public enum WEBSOCKET_PACKET_TYPES
        {
            LWS_WS_OPCODE_07__TEXT_FRAME,
            LWS_WS_OPCODE_07__BINARY_FRAME,
            LWS_WS_OPCODE_07__CLOSE,
            LWS_WS_OPCODE_07__PING
        }

        public delegate int WebSocketClientAsyncReceiveCallback(byte[] data, uint datalen, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_RESULT_CODES result);
        public delegate int WebSocketClientAsyncSendCallback(WEBSOCKET_RESULT_CODES result);
        public delegate int WebSocketClientAsyncConnectCallback(WEBSOCKET_RESULT_CODES result);
        public delegate int WebSocketClientAsyncDisconnectCallback(WEBSOCKET_RESULT_CODES result, object userObject);

        private ClientWebSocket _socket;

        public WebSocketClientAsyncReceiveCallback ReceiveCallBack { get; set; }
        public WebSocketClientAsyncSendCallback SendCallBack { get; set; }
        public WebSocketClientAsyncConnectCallback ConnectionCallBack { get; set; }
        public WebSocketClientAsyncDisconnectCallback DisconnectCallBack { get; set; }

        public bool SSL { get; set; }
        public string URL { get; set; }
        public uint Port { get; set; }

        public bool Connected
        {
            get { return _socket != null && _socket.State == WebSocketState.Open; }
        }

        private Uri _uri()
        {
            UriBuilder builder = new UriBuilder(URL);
            builder.Port = (int)Port;
            return builder.Uri;
        }

        public WEBSOCKET_RESULT_CODES ConnectAsync()
        {
            _socket = new ClientWebSocket();
            ClientWebSocket socket = _socket;
            socket.ConnectAsync(_uri(), CancellationToken.None).ContinueWith(t =>
            {
                if (ConnectionCallBack != null)
                {
                    ConnectionCallBack(t.IsFaulted ? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR : WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS);
                }
            });
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
        }

        public WEBSOCKET_RESULT_CODES Disconnect()
        {
            try
            {
                if (_socket != null && _socket.State == WebSocketState.Open)
                {
                    _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
                }
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
            }
            catch (Exception)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
            }
        }

        public WEBSOCKET_RESULT_CODES DisconnectAsync(object userObject)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                WEBSOCKET_RESULT_CODES result = Disconnect();
                if (DisconnectCallBack != null)
                {
                    DisconnectCallBack(result, userObject);
                }
            });
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
        }

        public WEBSOCKET_RESULT_CODES Send(byte[] data, uint length, WEBSOCKET_PACKET_TYPES type)
        {
            if (!Connected)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_INVALID_STATE;
            }
            // Pings are answered by ClientWebSocket's own keep-alive; nothing is sent for them.
            if (type == WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__PING)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
            }
            WebSocketMessageType messageType = type == WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__TEXT_FRAME ? WebSocketMessageType.Text : WebSocketMessageType.Binary;
            try
            {
                _socket.SendAsync(new ArraySegment<byte>(data, 0, (int)length), messageType, true, CancellationToken.None).Wait();
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
            }
            catch (Exception)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
            }
        }

        public WEBSOCKET_RESULT_CODES SendAsync(byte[] data, uint length, WEBSOCKET_PACKET_TYPES type)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                WEBSOCKET_RESULT_CODES result = Send(data, length, type);
                if (SendCallBack != null)
                {
                    SendCallBack(result);
                }
            });
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
        }

        /// <summary>
        /// Reads one whole message and hands it to ReceiveCallBack.
        /// </summary>
        public WEBSOCKET_RESULT_CODES ReceiveAsync()
        {
            ClientWebSocket socket = _socket;
            ThreadPool.QueueUserWorkItem(o =>
            {
                byte[] buffer = new byte[65536];
                int count = 0;
                WEBSOCKET_PACKET_TYPES opcode = WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__CLOSE;
                WEBSOCKET_RESULT_CODES code = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
                try
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        if (count == buffer.Length)
                        {
                            Array.Resize(ref buffer, buffer.Length * 2);
                        }
                        result = socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), CancellationToken.None).Result;
                        count += result.Count;
                    } while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
                    opcode = result.MessageType == WebSocketMessageType.Close ? WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__CLOSE
                        : result.MessageType == WebSocketMessageType.Text ? WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__TEXT_FRAME
                        : WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME;
                }
                catch (Exception)
                {
                    code = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
                }
                Array.Resize(ref buffer, count);
                if (ReceiveCallBack != null)
                {
                    ReceiveCallBack(buffer, (uint)count, opcode, code);
                }
            });
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
        }
    }
}
