using System;
using System.Linq;
using Janus.Debug;

/* S# Specific Imports */

using Crestron.SimplSharp.CrestronSockets;

namespace Janus.Comms
{
    /// <summary>
    /// TCP client connection wrapper object
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class TCP : CommsInterface, IDisposable
    {
        private readonly Debug.Debug DBG; //!< the debug object
        private readonly object _lock = new object();
        private TCPClient _client; //!< the current client, null while there is no link or attempt
        private bool _connected;
        private string _host;
        private int _port;
        private int _bufferSize = Socket.DEFAULT_BUFFERSIZE;

        #region Custom Events

        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

        #endregion

        public TCP()
        {
            DBG = new Debug.Debug(this, true);
        }

        /// <summary>
        /// Dont forget to clean up after yourself
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// True once the connect has completed, until the link is closed from either end
        /// </summary>
        public bool IsConnected
        {
            get
            {
                TCPClient client = _client;
                return _connected && client != null && client.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED;
            }
        }

        public int Port
        {
            get { return _port; }
        }

        public string RemoteAddress
        {
            get { return string.IsNullOrEmpty(_host) ? "0.0.0.0" : _host; }
        }

        /// <summary>
        /// The SDK client does not report its own end, so this is always the any-address.
        /// </summary>
        public string LocalAddress
        {
            get { return "0.0.0.0"; }
        }

        /// <summary>
        /// Notify listeners of the new connection state
        /// </summary>
        /// <param name="status">The new connection state</param>
        private void _updateConnectionStatus(bool status)
        {
            DBG.d(String.Format("_updateConnectionStatus : {0}", status));

            ConnectionStatusChangedEventHandler handler = onConnectionStatusChanged;
            if (handler != null)
            {
                handler(status);
            }
        }

        public void Initialise(string host, int port)
        {
            DBG.i(String.Format("Initialise ip = {0}, Port = {1}", host, port));

            // As in WebSocket, a missing host or zero port leaves the previous settings unchanged.
            if (string.IsNullOrEmpty(host))
            {
                DBG.e("IP Address not set");
                return;
            }

            if (port <= 0)
            {
                DBG.e("Port not set");
                return;
            }

            _host = host;
            _port = port;
        }

        /// <summary>
        /// Start connecting. onConnectionStatusChanged(true) follows when the link is up, or (false)
        /// when the attempt fails.
        /// </summary>
        public void Connect()
        {
            DBG.d("Connect Called");
            if (string.IsNullOrEmpty(_host) || _port <= 0)
            {
                DBG.e("Connect - Initialise has not set the address");
                return;
            }

            TCPClient old;
            TCPClient client = new TCPClient(_host, _port, _bufferSize);
            client.SocketStatusChange += _onSocketStatusChange;
            lock (_lock)
            {
                old = _client;
                _client = client;
                _connected = false;
            }
            // Any earlier link or attempt is dropped quietly, since this one replaces it.
            _release(old);

            SocketErrorCodes result = client.ConnectToServerAsync(_onConnect);
            DBG.d(String.Format("Connect() Status : {0}", result));
            if (result != SocketErrorCodes.SOCKET_OK && result != SocketErrorCodes.SOCKET_OPERATION_PENDING)
            {
                _dropped(client);
            }
        }

        public void Disconnect()
        {
            DBG.d("Disconnect Called");
            TCPClient client;
            lock (_lock)
            {
                client = _client;
                _client = null;
                _connected = false;
            }
            // Listeners hear of it only when there was a link or an attempt to end.
            if (client != null)
            {
                _release(client);
                _updateConnectionStatus(false);
            }
        }

        /// <summary>
        /// Send data across the socket to the remote end.
        /// </summary>
        /// <param name="theData">Byte array of data to send</param>
        public void SendData(byte[] theData)
        {
            TCPClient client = _client;
            if (client == null || !_connected)
            {
                DBG.d("SendData - Cannot send not connected");
                return;
            }

            DBG.vbin("SendData", theData);
            SocketErrorCodes result = client.SendData(theData, theData.Length);
            if (result != SocketErrorCodes.SOCKET_OK)
            {
                // A failed send on a stream means the link has gone.
                DBG.w(String.Format("SendData failed : {0}", result));
                _dropped(client);
            }
        }

        /// <summary>
        /// The stream send returns as soon as the bytes are handed to the network stack, so this
        /// goes the same way as SendData and keeps the bytes in order.
        /// </summary>
        public void SendDataASync(byte[] theData)
        {
            SendData(theData);
        }

        private void _onConnect(TCPClient client)
        {
            DBG.d(String.Format("_onConnect {0}", client.ClientStatus));
            if (client.ClientStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                _dropped(client);
                return;
            }

            lock (_lock)
            {
                if (client != _client)
                {
                    return; // replaced or disconnected while connecting
                }
                _connected = true;
            }
            _updateConnectionStatus(true);
            // One read per call; _onReceive asks for the next.
            _receive(client);
        }

        private void _receive(TCPClient client)
        {
            SocketErrorCodes result = client.ReceiveDataAsync(_onReceive);
            if (result != SocketErrorCodes.SOCKET_OK && result != SocketErrorCodes.SOCKET_OPERATION_PENDING)
            {
                DBG.d(String.Format("ReceiveDataAsync : {0}", result));
                _dropped(client);
            }
        }

        private void _onReceive(TCPClient client, int numberOfBytesReceived)
        {
            if (client != _client)
            {
                return;
            }
            if (numberOfBytesReceived <= 0)
            {
                // Closed by the remote end or failed.
                _dropped(client);
                return;
            }

            byte[] rxData = client.IncomingDataBuffer.Take(numberOfBytesReceived).ToArray();
            DBG.vbin("ReceiveCallback", rxData);
            try
            {
                ReceivedFromNetworkEventHandler handler = onReceivedFromNetwork;
                if (handler != null)
                {
                    handler(rxData);
                }
            }
            catch (Exception e)
            {
                // A listener's fault must not stop the reading.
                Debug.Debug.LogException(e);
            }
            _receive(client);
        }

        private void _onSocketStatusChange(TCPClient client, SocketStatus status)
        {
            DBG.d(String.Format("SocketStatusChange {0}", status));
            if (status == SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY || status == SocketStatus.SOCKET_STATUS_CONNECT_FAILED
                || status == SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST)
            {
                _dropped(client);
            }
        }

        /// <summary>
        /// The link (or the attempt) has gone without Disconnect being called: free the client and
        /// tell listeners, once per client.
        /// </summary>
        private void _dropped(TCPClient client)
        {
            lock (_lock)
            {
                if (client != _client)
                {
                    return;
                }
                _client = null;
                _connected = false;
            }
            DBG.d("Connection lost");
            _release(client);
            _updateConnectionStatus(false);
        }

        private void _release(TCPClient client)
        {
            if (client != null)
            {
                client.SocketStatusChange -= _onSocketStatusChange;
                client.DisconnectFromServer();
                client.Dispose();
            }
        }

        public override string ToString()
        {
            return IsConnected ? "Connected to " + RemoteAddress + ":" + Port : "Not Connected";
        }
    }
}
