using System;

namespace Janus.Comms
{
    /// <summary>
    /// Raised with each block of bytes a socket reads
    /// </summary>
    public delegate void SocketDataRXEventHandler(Socket socket, byte[] data);

    /// <summary>
    /// Raised after each send with the number of bytes that went out (0 when the send failed)
    /// </summary>
    public delegate void SocketDataTXEventHandler(Socket socket, int bytesSent);

    /// <summary>
    /// Raised when a socket's state changes
    /// </summary>
    public delegate void SocketStatusChangeEventHandler(Socket socket, Socket.J_SocketStatus status);

    /// <summary>
    /// Base of the byte-level sockets (such as UDPBroadcast): connect, send, and events for what
    /// comes in, what goes out and the socket's state.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public abstract class Socket
    {
        /// <summary>
        /// Receive buffer size used by ConnectTo(host, port)
        /// </summary>
        public const int DEFAULT_BUFFERSIZE = 4096;

        public enum J_SocketStatus
        {
            UNINITIALISED,
            CONNECTED,
            DISCONNECTED
        }

        #region Custom Events

        public event SocketDataRXEventHandler DataRX;
        public event SocketDataTXEventHandler DataTX;
        public event SocketStatusChangeEventHandler SocketStatusChange;

        #endregion

        public abstract void ConnectTo(string host, int port, int bufferSize);

        public abstract void ConnectTo(string host, int port);

        public abstract void Disconnect();

        public abstract void SendData(byte[] theData);

        public abstract void SendDataASync(byte[] theData);

        protected void Raise_RX(Socket socket, byte[] theData)
        {
            // Copied so a listener can't see the handler's list change part way through.
            SocketDataRXEventHandler handler = DataRX;
            if (handler != null)
            {
                handler(socket, theData);
            }
        }

        protected void Raise_TX(Socket socket, int bytesSent)
        {
            SocketDataTXEventHandler handler = DataTX;
            if (handler != null)
            {
                handler(socket, bytesSent);
            }
        }

        protected void Raise_SocketStatusChange(Socket socket, J_SocketStatus status)
        {
            SocketStatusChangeEventHandler handler = SocketStatusChange;
            if (handler != null)
            {
                handler(socket, status);
            }
        }
    }
}
