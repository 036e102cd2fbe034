using System;

namespace Janus.Comms
{
    /// <summary>
    /// Raised by a transport when its link comes up (true) or goes down (false)
    /// </summary>
    /// <param name="connected">The new connection state</param>
    public delegate void ConnectionStatusChangedEventHandler(bool connected);

    /// <summary>
    /// Raised by a transport with each block of bytes read from the network
    /// </summary>
    /// <param name="data">The bytes received, exactly as many as were read</param>
    public delegate void ReceivedFromNetworkEventHandler(byte[] data);

    /// <summary>
    /// A transport the MessageHandler drives: it connects, sends bytes and reports what it receives
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public interface CommsInterface : IDisposable
    {
        event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

        void Connect();
        void Disconnect();
        void SendData(byte[] theData);
        void SendDataASync(byte[] theData);

        bool IsConnected { get; }
        int Port { get; }
        string RemoteAddress { get; }
        string LocalAddress { get; }
    }

    /// <summary>
    /// A transport that also takes whole message objects (such as HTTPMsg) rather than bytes
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public interface ExtendedCommsInterface : CommsInterface
    {
        void SendData(object msg);
    }

    /// <summary>
    /// Marks a queued message as an HTTP request, which the MessageHandler passes whole to an
    /// ExtendedCommsInterface instead of encoding it as text.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class HTTPMsg
    {
    }
}
