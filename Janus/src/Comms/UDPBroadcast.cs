/*
 * Wraps a Crestron UDPServer behind the Socket base class so callers can use one UDP endpoint like
 * any other socket. ConnectTo creates and enables the server, raises CONNECTED, and arms one
 * asynchronous receive. Each datagram is copied out and raised as RX, and then the next receive is
 * armed. SendData reports the bytes sent through TX straight away, while SendDataASync reports
 * them from its completion callback, or reports 0 at once if the send is refused. Call ConnectTo
 * before either send, since both use _client directly.
 */
using Crestron.SimplSharp.CrestronSockets;
using Janus.Debug;
using System;
using System.Linq;

namespace Janus.Comms
{
    /// <summary>
    /// A cheap and cheerfull interface to any device that supports UDP with the existence of crestron
    /// </summary>
    sealed class UDPBroadcast : Socket
{
        /// <summary>
        /// One logger per class, keyed by the full type name.
        /// </summary>
        private static readonly Debug.Debug DBG = new Debug.Debug(typeof(UDPBroadcast).FullName);

        /// <summary>
        /// Null until ConnectTo runs; each ConnectTo call assigns a new server here.
        /// </summary>
        private UDPServer _client;

        public UDPBroadcast()
        {
        }

        public void Dispose()
        {
            Disconnect();  // if already disconnected, no side-effects

            if (_client != null)
            {
                _client.Dispose();
            }
        }


        public bool IsConnected
        {
            get
            {
                // False when no server exists yet, so reading this before ConnectTo is allowed.
                return _client != null && (_client.ServerStatus == SocketStatus.SOCKET_STATUS_CONNECTED);
            }
        }

        /// <summary>
        /// UDP port
        /// </summary>
        public int Port
        {
            get
            {
                if (_client != null) return _client.PortNumber;
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Remote address
        /// </summary>
        public string RemoteAddress
        {
            get 
            {
                if (_client != null)
                {
                    // The accept address the server was built with in ConnectTo.
                    return _client.AddressToAcceptConnectionFrom;
                }
                else
                {
                    return "0.0.0.0";
                }
            }
        }

        public string LocalAddress
        {
            get
            {
                if (_client != null)
                {
                    // The sender of the most recent datagram, as recorded by the server, not an
                    // address of this host.
                    return _client.IPAddressLastMessageReceivedFrom;
                }
                else
                {
                    return "0.0.0.0";
                }
            }
        }

        public override void ConnectTo(string host, int port, int bufferSize)
        {
            DBG.d(String.Concat("Connect to: ", host, ":", port, " with a buffer of: ", bufferSize, " bytes"));
            _client = new UDPServer(host, port, bufferSize);
            // The server is enabled before the receive is armed, so the first datagram has a
            // listener.
            _client.EnableUDPServer();
            //Start receiving data
            _client.ReceiveDataAsync(_onCrestronSocketReceive);

            // CONNECTED is raised without checking ServerStatus, so IsConnected can still be false
            // after this event.
            Raise_SocketStatusChange(this, J_SocketStatus.CONNECTED);
        }

        public override void ConnectTo(string host, int port)
        {
            ConnectTo(host, port, DEFAULT_BUFFERSIZE);
        }

        public override void Disconnect()
        {
            DBG.d(String.Concat("Disconnecting: ", RemoteAddress, ":", Port));
            if (_client != null)
            {
                _client.DisableUDPServer();
            }
            // DISCONNECTED is raised even when no server was ever created.
            Raise_SocketStatusChange(this, J_SocketStatus.DISCONNECTED);

        }


        public override void SendData(byte[] theData)
        {
            int bytesSent = 0;
            SocketErrorCodes status = _client.SendData(theData, theData.Length);
            // TX reports all or nothing: a 10-byte send reports 10 on SOCKET_OK and 0 on any other
            // status.
            if (status == SocketErrorCodes.SOCKET_OK)
            {
                bytesSent = theData.Length;
            }
            else
            {
                DBG.e("UDP Error: " + status.ToString());
            }

            DBG.d("Synchronous sent " + bytesSent + " bytes");
            Raise_TX(this, bytesSent);
        }

        public override void SendDataASync(byte[] theData)
        {
            bool sendOk = true;
            DBG.d("Attempting asynchronous send of " + theData.Length + " bytes");
            // SOCKET_OPERATION_PENDING counts as success, and in that case TX comes later from
            // _onCrestronSocketSend.
            SocketErrorCodes status = _client.SendDataAsync(theData, theData.Length, _onCrestronSocketSend);

            // Anything other than OK or pending means the send failed
            if (status != SocketErrorCodes.SOCKET_OK && SocketErrorCodes.SOCKET_OPERATION_PENDING != status)
            {
                sendOk = false;
                DBG.w("Asynchronous send failed " + status);
            }

            if (!sendOk)
            {
                DBG.w("Asynchronous send failed");
                Raise_TX(this, 0);
            }
        }


        private void _onCrestronSocketReceive(UDPServer myUDPClient, int numberOfBytesReceived)
        {
            // A zero-byte receive neither raises RX nor re-arms, so reception stops until
            // ConnectTo runs again.
            if (numberOfBytesReceived > 0)
            {
                // The incoming buffer is sized by bufferSize, so only the first
                // numberOfBytesReceived bytes belong to this datagram.
                byte[] rxData = myUDPClient.IncomingDataBuffer.Take(numberOfBytesReceived).ToArray();
                Raise_RX(this, rxData);

                //Can only receive one from the Async method, must fire again to receive subsequent
                myUDPClient.ReceiveDataAsync(_onCrestronSocketReceive);
            }
        }

        private void _onCrestronSocketSend(UDPServer myUDPClient, int numberOfBytesSent)
        {
            DBG.d("Asynchronous sent " + numberOfBytesSent + " bytes");
            Raise_TX(this, numberOfBytesSent);
        }

        public override string ToString()
        {
            // Uses IsConnected, so the text reads Not Connected until the server reports
            // connected.
            return IsConnected ? LocalAddress + " is connected to " + RemoteAddress + ":" + Port : "Not Connected";
        }
    }
}
