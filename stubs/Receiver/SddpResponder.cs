// Stands in for the receiver's SDDP side: answers an SDDP SEARCH on its address with the receiver's
// description, and tells the last searcher it has gone offline when it stops.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ReceiverStandIn
{
    public class SddpResponder : IDisposable
    {
        public const int SDDP_PORT = 1902;

        private readonly IPEndPoint _local;
        private System.Net.Sockets.Socket _socket;
        private volatile IPEndPoint _lastSearcher;
        private int _answered;

        /// <summary>
        /// Binds ADDRESS:port only (with address reuse), so a discoverer on this machine can bind
        /// 0.0.0.0:port too and still receive the replies. ADDRESS must not be the one the searcher
        /// sends from (127.0.0.1 on loopback), or the replies would come back here.
        /// </summary>
        public SddpResponder(string address, int port = SDDP_PORT)
        {
            _local = new IPEndPoint(IPAddress.Parse(address), port);
        }

        /// <summary>
        /// Number of SEARCHes answered so far.
        /// </summary>
        public int Answered
        {
            get { return Volatile.Read(ref _answered); }
        }

        public void Start()
        {
            if (_socket != null)
            {
                return;
            }
            _socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _socket.Bind(_local);
            Console.WriteLine("SDDP: answering SEARCH on " + _local);
            _ = _receive(_socket);
        }

        public void Stop()
        {
            var socket = _socket;
            _socket = null;
            if (socket == null)
            {
                return;
            }
            var searcher = _lastSearcher;
            if (searcher != null)
            {
                Console.WriteLine("SDDP: NOTIFY OFFLINE to " + searcher);
                socket.SendTo(Encoding.ASCII.GetBytes("NOTIFY OFFLINE SDDP/1.0\r\n" + _headers()), searcher);
            }
            socket.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task _receive(System.Net.Sockets.Socket socket)
        {
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    var result = await socket.ReceiveFromAsync(new ArraySegment<byte>(buffer), SocketFlags.None, new IPEndPoint(IPAddress.Any, 0)).ConfigureAwait(false);
                    string msg = Encoding.ASCII.GetString(buffer, 0, result.ReceivedBytes);
                    if (msg.StartsWith("SEARCH "))
                    {
                        var searcher = (IPEndPoint)result.RemoteEndPoint;
                        Console.WriteLine("SDDP: answering " + msg.Substring(0, msg.IndexOf('\r') < 0 ? msg.Length : msg.IndexOf('\r')) + " from " + searcher);
                        _lastSearcher = searcher;  // before replying: the searcher may stop us as soon as it has the reply
                        socket.SendTo(Encoding.ASCII.GetBytes("SDDP/1.0 200 OK\r\n" + _headers()), searcher);
                        Interlocked.Increment(ref _answered);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private string _headers()
        {
            return "From: \"" + _local + "\"\r\n" +
                   "Host: \"receiver \\\"stand-in\\\"\"\r\n" +
                   "Max-Age: 1800\r\n" +
                   "Type: \"standin:receiver\"\r\n" +
                   "Primary-Proxy: \"receiver\"\r\n" +
                   "Proxies: \"receiver\"\r\n" +
                   "Manufacturer: \"Stand-in\"\r\n" +
                   "Model: \"Receiver\"\r\n" +
                   "Driver: \"receiver_standin\"\r\n" +
                   "Config-URL: \"http://" + _local.Address + "/\"\r\n";
        }
    }
}
