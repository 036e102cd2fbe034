// Stand-in for the control system's SDK (Crestron.SimplSharp.CrestronSockets): the UDP server that
// Janus's UDPBroadcast uses, on System.Net.Sockets.
using System;
using System.Threading.Tasks;
using Net = System.Net;
using NetSockets = System.Net.Sockets;

namespace Crestron.SimplSharp.CrestronSockets
{
    public delegate void UDPServerReceiveDataHandler(UDPServer myUDPServer, int numberOfBytesReceived);

    public delegate void UDPServerSendCallback(UDPServer myUDPServer, int numberOfBytesSent);

    /// <summary>
    /// Listens on its port on all addresses (with address reuse), joins the group when its address is
    /// multicast, takes datagrams only from its address unless that is multicast, and sends to address:port.
    /// </summary>
    public class UDPServer : IDisposable
    {
        private readonly Net.IPEndPoint _remote;
        private NetSockets.Socket _socket;

        public UDPServer(string addressToAcceptConnectionFrom, int port, int bufferSize)
        {
            AddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            PortNumber = port;
            IncomingDataBuffer = new byte[bufferSize];
            Net.IPAddress address;
            if (!Net.IPAddress.TryParse(addressToAcceptConnectionFrom, out address))
            {
                address = Array.Find(Net.Dns.GetHostAddresses(addressToAcceptConnectionFrom),
                    a => a.AddressFamily == NetSockets.AddressFamily.InterNetwork);
            }
            _remote = new Net.IPEndPoint(address, port);
            ServerStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
        }

        public string AddressToAcceptConnectionFrom { get; private set; }

        public int PortNumber { get; private set; }

        public byte[] IncomingDataBuffer { get; private set; }

        public string IPAddressLastMessageReceivedFrom { get; private set; }

        public SocketStatus ServerStatus { get; private set; }

        private bool _isMulticast
        {
            get
            {
                byte first = _remote.Address.GetAddressBytes()[0];
                return first >= 224 && first <= 239;
            }
        }

        public SocketErrorCodes EnableUDPServer()
        {
            if (_socket != null)
            {
                return SocketErrorCodes.SOCKET_OK;
            }
            var socket = new NetSockets.Socket(NetSockets.AddressFamily.InterNetwork, NetSockets.SocketType.Dgram, NetSockets.ProtocolType.Udp);
            try
            {
                socket.SetSocketOption(NetSockets.SocketOptionLevel.Socket, NetSockets.SocketOptionName.ReuseAddress, true);
                socket.Bind(new Net.IPEndPoint(Net.IPAddress.Any, PortNumber));
                if (_isMulticast)
                {
                    socket.SetSocketOption(NetSockets.SocketOptionLevel.IP, NetSockets.SocketOptionName.AddMembership,
                        new NetSockets.MulticastOption(_remote.Address));
                }
            }
            catch (NetSockets.SocketException)
            {
                socket.Dispose();
                ServerStatus = SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST;
                return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
            }
            _socket = socket;
            ServerStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes DisableUDPServer()
        {
            var socket = _socket;
            _socket = null;
            ServerStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            if (socket != null)
            {
                socket.Dispose();
            }
            return SocketErrorCodes.SOCKET_OK;
        }

        /// <summary>
        /// Receives one datagram from the accepted address into IncomingDataBuffer, then calls back
        /// (with 0 when the server is disabled meanwhile).
        /// </summary>
        public SocketErrorCodes ReceiveDataAsync(UDPServerReceiveDataHandler callback)
        {
            var socket = _socket;
            if (socket == null)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            Task.Run(async () =>
            {
                int n = 0;
                try
                {
                    while (true)
                    {
                        NetSockets.SocketReceiveFromResult result;
                        try
                        {
                            result = await socket.ReceiveFromAsync(IncomingDataBuffer, NetSockets.SocketFlags.None,
                                new Net.IPEndPoint(Net.IPAddress.Any, 0));
                        }
                        catch (NetSockets.SocketException e) when (e.SocketErrorCode == NetSockets.SocketError.MessageSize
                            || e.SocketErrorCode == NetSockets.SocketError.ConnectionReset)
                        {
                            continue;  // a datagram larger than the buffer, or an unreachable peer: drop it
                        }
                        var sender = ((Net.IPEndPoint)result.RemoteEndPoint).Address;
                        if (_isMulticast || sender.Equals(_remote.Address))
                        {
                            IPAddressLastMessageReceivedFrom = sender.ToString();
                            n = result.ReceivedBytes;
                            break;
                        }
                    }
                }
                catch (NetSockets.SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                callback(this, n);
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes SendData(byte[] data, int length)
        {
            var socket = _socket;
            if (socket == null)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            try
            {
                socket.SendTo(data, 0, length, NetSockets.SocketFlags.None, _remote);
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (Exception)
            {
                return SocketErrorCodes.SOCKET_NOT_ALLOWED;
            }
        }

        public SocketErrorCodes SendDataAsync(byte[] data, int length, UDPServerSendCallback callback)
        {
            if (_socket == null)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            Task.Run(() => callback(this, SendData(data, length) == SocketErrorCodes.SOCKET_OK ? length : 0));
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public void Dispose()
        {
            DisableUDPServer();
        }
    }
}
