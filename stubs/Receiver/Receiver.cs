// Stands in for the receiver (the amplifier both drivers control): answers its framed protocol on
// port 50000. A frame in is '#', command, length, data, '\r'; the answer is '#', command, 0, length,
// data, '\r'. Data 0xF0 asks for the command's stored value, any other data is stored and echoed,
// and a frame whose '\r' is not where its length says is answered 0x85.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ReceiverStandIn
{
    public class Receiver : IDisposable
    {
        public const byte ANSWER_OK = 0x00;
        public const byte ANSWER_BAD_FRAME = 0x85;
        public const byte REQUEST = 0xF0;

        private readonly string _address;
        private readonly int _port;
        private readonly object _lock = new object();
        private readonly Dictionary<byte, byte[]> _values = new Dictionary<byte, byte[]>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        public Receiver(string address, int port = 50000)
        {
            _address = address;
            _port = port;
            // The handshake command reports model 1 until told otherwise.
            _values[(byte)'P'] = new byte[] { 1 };
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Parse(_address), _port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Console.WriteLine("Receiver listening on {0}:{1}", _address, _port);
            TcpListener listener = _listener;
            Task.Run(() => _accept(listener));
        }

        public void Stop()
        {
            TcpListener listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Stop();
            }
            lock (_lock)
            {
                foreach (TcpClient client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The value stored for a command (what the last set sent), null when none was set.
        /// </summary>
        public byte[] Value(char command)
        {
            lock (_lock)
            {
                byte[] stored;
                return _values.TryGetValue((byte)command, out stored) ? stored : null;
            }
        }

        private async Task _accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                lock (_lock)
                {
                    _clients.Add(client);
                }
                Console.WriteLine("Client {0} connected", client.Client.RemoteEndPoint);
                _ = Task.Run(() => _serve(client));
            }
        }

        private async Task _serve(TcpClient client)
        {
            string who = client.Client.RemoteEndPoint.ToString();
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[1024];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        pending.Add(buffer[i]);
                    }
                    byte[] answer;
                    while ((answer = _nextAnswer(pending, who)) != null)
                    {
                        Console.WriteLine("OUT {0} {1}", who, Readable(answer));
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
            lock (_lock)
            {
                _clients.Remove(client);
            }
            client.Close();
            Console.WriteLine("Client {0} disconnected", who);
        }

        /// <summary>
        /// Takes the next whole frame off pending and returns its answer; null when none is complete.
        /// </summary>
        private byte[] _nextAnswer(List<byte> pending, string who)
        {
            int start = pending.IndexOf((byte)'#');
            if (start < 0)
            {
                pending.Clear();
                return null;
            }
            pending.RemoveRange(0, start);
            if (pending.Count < 3 || pending.Count < pending[2] + 4)
            {
                return null;
            }
            byte command = pending[1];
            int length = pending[2];
            if (pending[length + 3] != '\r')
            {
                Console.WriteLine("IN  {0} {1} (bad terminator)", who, Readable(pending.GetRange(0, length + 4).ToArray()));
                // Drops this '#' only, so a frame that follows is still found.
                pending.RemoveAt(0);
                return _frame(command, ANSWER_BAD_FRAME, new byte[0]);
            }
            byte[] data = pending.GetRange(3, length).ToArray();
            Console.WriteLine("IN  {0} {1}", who, Readable(pending.GetRange(0, length + 4).ToArray()));
            pending.RemoveRange(0, length + 4);

            lock (_lock)
            {
                if (length == 1 && data[0] == REQUEST)
                {
                    byte[] stored;
                    data = _values.TryGetValue(command, out stored) ? stored : new byte[] { 0 };
                }
                else
                {
                    _values[command] = data;
                }
            }
            return _frame(command, ANSWER_OK, data);
        }

        private static byte[] _frame(byte command, byte answer, byte[] data)
        {
            byte[] frame = new byte[data.Length + 5];
            frame[0] = (byte)'#';
            frame[1] = command;
            frame[2] = answer;
            frame[3] = (byte)data.Length;
            Array.Copy(data, 0, frame, 4, data.Length);
            frame[frame.Length - 1] = (byte)'\r';
            return frame;
        }

        /// <summary>
        /// Printable ASCII as itself, '\r' as \r, any other byte as \xNN.
        /// </summary>
        internal static string Readable(byte[] bytes)
        {
            StringBuilder text = new StringBuilder();
            foreach (byte b in bytes)
            {
                if (b == '\r')
                {
                    text.Append("\\r");
                }
                else if (b >= 0x20 && b < 0x7F && b != '\\')
                {
                    text.Append((char)b);
                }
                else
                {
                    text.AppendFormat("\\x{0:X2}", b);
                }
            }
            return text.ToString();
        }
    }
}
