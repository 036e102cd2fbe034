/*
 * Wraps a Crestron WebSocketClient so callers can set SSL, build a target URL, connect, send
 * binary frames and get incoming data and connection state through two events. The constructor
 * wires the client's four callbacks to this class. Initialise must run before Connect, because it
 * sets the URL and Port the client connects to. SSL must be set before Initialise, because the URL
 * scheme is chosen there. Receiving is a chain: a successful connect, a completed send and a
 * handled receive each call ReceiveAsync again, so data keeps arriving only while those callbacks
 * keep re-arming it.
 */
using System;
using System.Text;
using Janus.Debug;

/* S# Specific Imports */

using Crestron.SimplSharp.CrestronWebSocketClient;

namespace Janus.Comms
{
    /// <summary>
    /// WebSocket connection wrapper object
    /// </summary>
    internal class WebSocket : CommsInterface, IDisposable
    {

        /// <summary>
        /// The scheme follows the SSL flag: wss when it is set, ws when it is not.
        /// </summary>
        private string _urlFormat = "{0}://{1}{2}";
        private readonly Debug.Debug DBG; //!< the debug object
        /// <summary>
        /// Created once in the constructor and never replaced; every member reads or drives this
        /// one client.
        /// </summary>
        private WebSocketClient cws; // !< Custom crestron websocket client


        #region Custom Events

        /// <summary>
        /// Raised with true after a successful connect, and with false after a failed connect or a
        /// successful disconnect.
        /// </summary>
        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        /// <summary>
        /// Gets the raw frame bytes only for receives that succeeded and are not close frames.
        /// </summary>
        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

        #endregion

        public WebSocket()
        {
            DBG = new Debug.Debug(this, true);
            cws = new WebSocketClient();
            // Each callback returns 0 when handled, and -1 when ReceiveCallback or SendCallback
            // caught an exception.
            cws.ReceiveCallBack = new WebSocketClient.WebSocketClientAsyncReceiveCallback(ReceiveCallback);
            cws.SendCallBack = new WebSocketClient.WebSocketClientAsyncSendCallback(SendCallback);
            cws.ConnectionCallBack = new WebSocketClient.WebSocketClientAsyncConnectCallback(ConnectionCallBack);
            cws.DisconnectCallBack = new WebSocketClient.WebSocketClientAsyncDisconnectCallback(DisconnectCallBack);
        }

        /// <summary>
        /// Dont forget to clean up after yourself
        /// </summary>
        public void Dispose()
        {
            // Disconnects with the blocking call, unlike Disconnect, which uses DisconnectAsync;
            // the client itself stays referenced.
            if (cws != null)
            {
                cws.Disconnect();
            }


        }

        /// <summary>
        /// Set the SSL flag
        /// </summary>
        public bool SSL
        {
            get { return cws.SSL; }
            // Changing this after Initialise leaves the already built URL with its old scheme.
            set { cws.SSL = value; }
        }


        /// <summary>
        /// Return the real connection state of the peer
        /// Note that in some network conditions this may not detect all disconnected peers
        /// </summary>
        public bool IsConnected
        {
            get { return cws.Connected; }
        }


        public int Port
        {
            // Port is stored as a uint by Initialise from an int, so the conversion back returns
            // the same value.
            get { return Convert.ToInt32(cws.Port); }
        }
		
		[System.Obsolete("Method1 is deprecated, please use Method2 instead.")]
		public string RemoteAddress {
			// Always returns an empty string.
			get { return ""; }
		}
		
		[System.Obsolete("Method1 is deprecated, please use Method2 instead.")]
		public string LocalAddress {
			get { return "";
			}
		}

        /// <summary>
        /// Notify listeners of the new connection state
        /// </summary>
        /// <param name="status">The new connection state</param>
        private void _updateConnectionStatus(bool status)
        {
            
                
            DBG.d(String.Format("_updateConnectionStatus : {0}", status));
           
            // With no subscribers the new state is only logged.
            if (onConnectionStatusChanged != null)
            {
                onConnectionStatusChanged(status);
            }

        }

        public void Initialise(string host, int port, string path)
        {
            DBG.i(String.Format("Initialise ip = {0}, Port = {1}, Path={2}", host, port, path));

            // Rejected input returns early and leaves any earlier URL and Port in place.
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(path))
            {
                DBG.e("IP Address or Path Not set");
                return;
            }

            if (port == 0)
            {
                DBG.e("Port not set");
                return;
            }

            string url = string.Format (_urlFormat , SSL ? "wss" : "ws", host, path);
            DBG.v(String.Format("Websocket URL = {0}",url));
            
            cws.URL = url;
            cws.Port = (uint)port;
        }

        /// <summary>
        /// bufferSize is ignored; this only forwards to the three-argument Initialise.
        /// </summary>
        [System.Obsolete("This is deprecated, please use Initialise(String host, int port , String path).")]
        public void Initialise(string host, int port, int bufferSize, string path)
        {
            Initialise (host, port, path);
        }

        public void Connect()
        {
            DBG.d("Connect Called");
            // Returns at once with a start code; the real outcome arrives in ConnectionCallBack.
            WebSocketClient.WEBSOCKET_RESULT_CODES result = cws.ConnectAsync();
            DBG.d(String.Format("Connect() Status : {0}", result.ToString()));
        }

        /// <summary>
        /// Only stores the target through Initialise; Connect still has to be called.
        /// </summary>
        public void ConnectTo(string host, int port, int bufferSize, string path)
        {
            Initialise(host, port, path);
        }

        public void ConnectTo(string host, int port, string path)
        {
            Initialise(host, port, path);
        }

        public void Disconnect()
        {
            DBG.d("Connect DisconnectSocket");
            // Completion is reported through DisconnectCallBack; the null is the object that
            // callback receives.
            cws.DisconnectAsync(null);
        }

        /// <summary>
        /// Send data across the socket to the remote end.
        /// </summary>
        /// <param name="theData">Byte array of data to send</param>
        public void SendData(byte[] theData)
        {
            // When not connected the data is dropped with only a log line, with no exception and
            // no queue.
            if (cws.Connected)
            {
                DBG.vbin("SendData", theData);
                // Sends the whole array as one binary frame.
                cws.Send(theData, (UInt32)theData.Length, WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME);
            }
            else
            {
                DBG.d("SendData - Cannot send not connected");
            }
        }

        public void SendDataASync(byte[] theData)
        {
            if (cws.Connected)
            {
                DBG.vbin("SendData", theData);
                // The result code is only logged; completion is handled in SendCallback, which
                // re-arms receiving.
                WebSocketClient.WEBSOCKET_RESULT_CODES result = cws.SendAsync(theData, (UInt32)theData.Length, WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME);
                DBG.d(String.Format("SendDataASync Result - {0}", result));
            }
            else
            {
                DBG.d("SendData - Cannot send not connected");
            }
        }

        public void SendPing()
        {
            DBG.d("Sending Ping");
            // Sends "ping" as the payload of a ping frame; when not connected nothing is sent and
            // no error is raised.
            byte[] payload = Encoding.ASCII.GetBytes("ping");
            if (cws.Connected) 
            {
                cws.SendAsync(payload, (UInt32)payload.Length, WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__PING);    
            }

        }

        /// <summary>
        /// A close frame triggers Disconnect and returns without re-arming. Data from successful
        /// receives goes to the listener, while failed receives or receives with no listener fall
        /// through to re-arming. An exception returns -1 and skips ReceiveAsync, ending the receive
        /// chain until the next connect or send.
        /// </summary>
        private int ReceiveCallback(byte[] data, UInt32 datalen, WebSocketClient.WEBSOCKET_PACKET_TYPES opcode, WebSocketClient.WEBSOCKET_RESULT_CODES result)
        {
            DBG.v(String.Format("ReceiveCallback WEBSOCKET_PACKET_TYPES : {0}", opcode));
            DBG.v(String.Format("ReceiveCallback WEBSOCKET_RESULT_CODES : {0}", result));
            try
            {
                if(opcode == WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__CLOSE)
                {
                    Disconnect();
                    return 0;
                }

                // Both a subscriber and a successful result are needed before data is passed on.
                if (onReceivedFromNetwork != null && result == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
                {
                    DBG.vbin("ReceiveCallback", data);
                    onReceivedFromNetwork(data);
                }


            }
            catch (Exception e)
            {
                Debug.Debug.LogException(e);
                DBG.e(String.Format("ReceiveCallback Exception : {0}", e.ToString()));
                return -1;
            }


            //Most likey ping response ... Just listenn for more data
            cws.ReceiveAsync();

            return 0;
        }

        /// <summary>
        /// On INVALID_STATE a disconnect is started, yet receiving is still re-armed afterwards.
        /// </summary>
        private int SendCallback(WebSocketClient.WEBSOCKET_RESULT_CODES result)
        {
            DBG.d(String.Format("SendCallback : {0}", result));
            try
            {
                if (WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_INVALID_STATE == result)
                {
                    Disconnect();
                }
                // Re-arms receiving after every send completion that does not throw.
                cws.ReceiveAsync();
            }
            catch (Exception e)
            {
                Debug.Debug.LogException(e);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Success reports true and starts the receive chain; any other result reports false
        /// without retrying.
        /// </summary>
        private int ConnectionCallBack(WebSocketClient.WEBSOCKET_RESULT_CODES result)
        {
            DBG.d(String.Format("ConnectionCallBack {0}", result));
            if (result == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
            {
                _updateConnectionStatus(true);
                cws.ReceiveAsync();

            }
            else
            {
                _updateConnectionStatus(false);
            }

            return 0;
        }

        /// <summary>
        /// Only a successful disconnect reports false; other results are logged and leave listeners
        /// unaware.
        /// </summary>
        private int DisconnectCallBack(WebSocketClient.WEBSOCKET_RESULT_CODES result, Object obj)
        {
            DBG.d(String.Format("DisconnectCallBack {0}", result));
            if (result == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
            {
                _updateConnectionStatus(false);
            }

            return 0;
        }
    }
}
