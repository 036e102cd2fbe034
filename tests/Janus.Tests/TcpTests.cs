/*
 * Runs the TCP and WebSocket classes against a TcpListener on a loopback address. Connection and
 * receive events go into blocking collections, so each assertion can wait for an event that may
 * arrive asynchronously. The first test covers connect, send, receive and remote close in order.
 * The second uses a freed port to get a refused connect. The third checks that a non-SSL WebSocket
 * opens with a plain HTTP request.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Janus.Comms;
using Xunit;

namespace Janus.Tests
{
    public class TcpTests
    {
        [Fact]
        public void ConnectsExchangesAndSeesRemoteClose()
        {
            var events = new BlockingCollection<string>();
            // Port 0 lets the system choose a free port, which is then read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
            listener.Start();
            using (var tcp = new TCP())
            {
                tcp.onConnectionStatusChanged += c => events.Add("connected " + c);
                tcp.onReceivedFromNetwork += d => events.Add("rx " + Encoding.ASCII.GetString(d));
                tcp.Initialise("127.0.0.2", ((IPEndPoint)listener.LocalEndpoint).Port);
                tcp.Connect();
                // The connect started above is accepted here, and only after that is the connected
                // event awaited.
                using (var peer = listener.AcceptTcpClient())
                {
                    Assert.Equal("connected True", Next(events));
                    Assert.True(tcp.IsConnected);
                    tcp.SendData(Encoding.ASCII.GetBytes("ping"));
                    var buffer = new byte[4];
                    Assert.Equal(4, peer.GetStream().Read(buffer, 0, 4));
                    peer.GetStream().Write(Encoding.ASCII.GetBytes("pong"), 0, 4);
                    Assert.Equal("rx pong", Next(events));
                }
                // Disposing the peer closed the remote end, and this must show up as a False
                // status event.
                Assert.Equal("connected False", Next(events));
                Assert.False(tcp.IsConnected);
            }
            listener.Stop();
        }

        [Fact]
        public void RefusedConnectReportsFalse()
        {
            var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener leaves a port that nothing listens on, so the connect is
            // refused.
            listener.Stop();
            var events = new BlockingCollection<bool>();
            using (var tcp = new TCP())
            {
                tcp.onConnectionStatusChanged += c => events.Add(c);
                tcp.Initialise("127.0.0.2", port);
                tcp.Connect();
                Assert.True(events.TryTake(out bool connected, 5000));
                Assert.False(connected);
            }
        }

        [Fact]
        public void PlainWebSocketOpensWithHttp()
        {
            var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
            listener.Start();
            using (var ws = new WebSocket { SSL = false })
            {
                ws.Initialise("127.0.0.2", ((IPEndPoint)listener.LocalEndpoint).Port, "/x");
                ws.Connect();
                using (var peer = listener.AcceptTcpClient())
                {
                    peer.ReceiveTimeout = 5000;
                    var buffer = new byte[4];
                    peer.GetStream().Read(buffer, 0, 4);
                    Assert.Equal("GET ", Encoding.ASCII.GetString(buffer));  // an HTTP upgrade, not a TLS handshake
                }
            }
            listener.Stop();
        }

        /// <summary>
        /// Waits up to five seconds for the next event and fails the test if none arrives.
        /// </summary>
        static string Next(BlockingCollection<string> events)
        {
            Assert.True(events.TryTake(out string item, 5000));
            return item;
        }
    }
}
