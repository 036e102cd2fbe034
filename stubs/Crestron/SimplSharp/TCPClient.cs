// Stand-in for the control system's SDK (Crestron.SimplSharp.CrestronSockets): the TCP client that
// Janus's TCP comms class uses, on System.Net.Sockets.
using System;
using System.Threading.Tasks;
using Net = System.Net;
using NetSockets = System.Net.Sockets;

namespace Crestron.SimplSharp.CrestronSockets
{
    public delegate void TCPClientConnectCallback(TCPClient myTCPClient);

    public delegate void TCPClientReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived);

    public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient myTCPClient, SocketStatus clientSocketStatus);

    /// <summary>
    /// Connects to address:port in the background, reads one block per ReceiveDataAsync call into
    /// IncomingDataBuffer, and raises SocketStatusChange on every change of ClientStatus.
    /// </summary>
    public class TCPClient : IDisposable
    {
        private readonly object _sync = new object();
        private NetSockets.Socket _socket;
        private SocketStatus _status = SocketStatus.SOCKET_STATUS_NO_CONNECT;
        private bool _disposed;

        public event TCPClientSocketStatusChangeEventHandler SocketStatusChange;

        public TCPClient(string addressToConnectTo, int port, int bufferSize)
        {
            AddressClientConnectedTo = addressToConnectTo;
            PortNumber = port;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public string AddressClientConnectedTo { get; private set; }

        public int PortNumber { get; private set; }

        public byte[] IncomingDataBuffer { get; private set; }

        public SocketStatus ClientStatus
        {
            get { lock (_sync) { return _status; } }
        }

        public SocketErrorCodes ConnectToServerAsync(TCPClientConnectCallback callback)
        {
            NetSockets.Socket socket;
            Net.IPAddress address;
            TCPClientSocketStatusChangeEventHandler handler;
            lock (_sync)
            {
                if (_disposed)
                {
                    return SocketErrorCodes.SOCKET_NOT_ALLOWED;
                }
                if (_status == SocketStatus.SOCKET_STATUS_CONNECTED || _status == SocketStatus.SOCKET_STATUS_WAITING)
                {
                    return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
                }
                if (!Net.IPAddress.TryParse(AddressClientConnectedTo, out address))
                {
                    try
                    {
                        address = Array.Find(Net.Dns.GetHostAddresses(AddressClientConnectedTo),
                            a => a.AddressFamily == NetSockets.AddressFamily.InterNetwork);
                    }
                    catch (NetSockets.SocketException)
                    {
                        address = null;
                    }
                    if (address == null)
                    {
                        return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
                    }
                }
                socket = new NetSockets.Socket(address.AddressFamily, NetSockets.SocketType.Stream, NetSockets.ProtocolType.Tcp);
                socket.NoDelay = true;
                _socket = socket;
                _status = SocketStatus.SOCKET_STATUS_WAITING;
                handler = SocketStatusChange;
            }
            if (handler != null)
            {
                handler(this, SocketStatus.SOCKET_STATUS_WAITING);
            }
            Task.Run(async () =>
            {
                bool ok = true;
                try
                {
                    await socket.ConnectAsync(new Net.IPEndPoint(address, PortNumber)).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    ok = false;
                }
                bool current;
                lock (_sync)
                {
                    current = _socket == socket;
                }
                if (!current)
                {
                    // Disconnected or disposed while connecting: the socket is no longer ours.
                    socket.Dispose();
                    return;
                }
                if (!ok)
                {
                    lock (_sync)
                    {
                        _socket = null;
                    }
                    socket.Dispose();
                }
                _setStatus(ok ? SocketStatus.SOCKET_STATUS_CONNECTED : SocketStatus.SOCKET_STATUS_CONNECT_FAILED);
                if (callback != null)
                {
                    callback(this);
                }
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallback callback)
        {
            NetSockets.Socket socket;
            lock (_sync)
            {
                if (_status != SocketStatus.SOCKET_STATUS_CONNECTED || _socket == null)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
                socket = _socket;
            }
            Task.Run(async () =>
            {
                int count;
                try
                {
                    count = await socket.ReceiveAsync(new ArraySegment<byte>(IncomingDataBuffer), NetSockets.SocketFlags.None).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    count = 0;
                }
                if (count <= 0)
                {
                    // The peer closed or the link failed. A close made on this side has already
                    // moved the socket out of CONNECTED, so it is not reported as remote.
                    bool remote;
                    lock (_sync)
                    {
                        remote = _socket == socket && _status == SocketStatus.SOCKET_STATUS_CONNECTED;
                        if (remote)
                        {
                            _socket = null;
                        }
                    }
                    if (remote)
                    {
                        socket.Dispose();
                        _setStatus(SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY);
                    }
                }
                if (callback != null)
                {
                    callback(this, count);
                }
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes SendData(byte[] dataToSend, int lengthToSend)
        {
            NetSockets.Socket socket;
            lock (_sync)
            {
                if (_status != SocketStatus.SOCKET_STATUS_CONNECTED || _socket == null)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
                socket = _socket;
            }
            try
            {
                int sent = 0;
                while (sent < lengthToSend)
                {
                    sent += socket.Send(dataToSend, sent, lengthToSend - sent, NetSockets.SocketFlags.None);
                }
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (Exception)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
        }

        public SocketErrorCodes DisconnectFromServer()
        {
            NetSockets.Socket socket;
            lock (_sync)
            {
                socket = _socket;
                _socket = null;
                if (socket == null && _status != SocketStatus.SOCKET_STATUS_WAITING)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(NetSockets.SocketShutdown.Both);
                }
                catch (Exception)
                {
                    // Not connected yet, or already reset by the peer.
                }
                socket.Dispose();
            }
            _setStatus(SocketStatus.SOCKET_STATUS_BROKEN_LOCALLY);
            return SocketErrorCodes.SOCKET_OK;
        }

        public void Dispose()
        {
            DisconnectFromServer();
            lock (_sync)
            {
                _disposed = true;
            }
        }

        private void _setStatus(SocketStatus status)
        {
            TCPClientSocketStatusChangeEventHandler handler;
            lock (_sync)
            {
                if (_status == status)
                {
                    return;
                }
                _status = status;
                handler = SocketStatusChange;
            }
            if (handler != null)
            {
                handler(this, status);
            }
        }
    }
}
