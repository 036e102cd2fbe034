/*
 * Tests the message queue in MessageHandler with an in-memory transport and a handler that treats
 * each '\r'-ended line as the answer to the message in flight. The tests cover ordering (one
 * message in flight at a time), polling when idle, immediate and single-tagged messages, and
 * retries and reconnects after a lost reply or dropped link. They also cover heartbeats. FakeComms
 * raises its events synchronously, so most checks can run straight after a Reply without waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Janus.Comms;
using Janus.MessageHandler;
using Xunit;

namespace Janus.Tests
{
    /// <summary>
    /// In-memory transport: Connect comes up at once, what is sent is recorded, Reply feeds input.
    /// </summary>
    class FakeComms : CommsInterface
    {
        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
        public readonly List<string> Sent = new List<string>();
        public int Connects;
        public bool IsConnected { get; private set; }
        public int Port { get { return 0; } }
        public string RemoteAddress { get { return "127.0.0.2"; } }
        public string LocalAddress { get { return "127.0.0.2"; } }

        /// <summary>
        /// Counts connects, so the tests can tell when the handler has remade the link.
        /// </summary>
        public void Connect() { Connects++; IsConnected = true; onConnectionStatusChanged?.Invoke(true); }
        public void Disconnect() { if (IsConnected) Drop(); }
        public void Drop() { IsConnected = false; onConnectionStatusChanged?.Invoke(false); }
        public void SendData(byte[] d) { lock (Sent) Sent.Add(Encoding.ASCII.GetString(d)); }
        public void SendDataASync(byte[] d) { SendData(d); }
        public void Reply(string text) { onReceivedFromNetwork(Encoding.ASCII.GetBytes(text)); }
        public void Dispose() { }
        public string[] SentNow() { lock (Sent) return Sent.ToArray(); }
    }

    /// <summary>
    /// Each "\r"-ended line answers the message in flight.
    /// </summary>
    class LineHandler : MessageHandler.MessageHandler
    {
        /// <summary>
        /// Counts calls to the idle poll and heartbeat hooks, and records every connection status
        /// change in order.
        /// </summary>
        public int Polls, Heartbeats;
        public readonly List<bool> Status = new List<bool>();

        public LineHandler(int retries, int ping)
        {
            CONNECTION_RETRY = retries;
            PING_TIME_PERIOD = ping;
            // A short reconnect delay keeps the reconnect tests within their 3 second waits.
            RECONNECT_DELAY = 50;
            ConnectionStatusChanged += c => { lock (Status) Status.Add(c); };
        }

        /// <summary>
        /// The message's text doubles as its key, so two "S" items are the same message for
        /// single-tag checks.
        /// </summary>
        public void Add(object msg, BlockTagsType block = BlockTagsType.NONE, int timeout = 2000) { AddMessage(new MessageItem(msg, msg.ToString(), block, timeout)); }
        public void Immediate(string msg) { SendImmediateMessage(new MessageItem(msg, msg, BlockTagsType.NONE, 2000)); }
        protected override void SendNextPoll() { Polls++; }
        protected override void OnSendHeartbeat() { Heartbeats++; }

        protected override string OnHandleInput(string inputBuffer, MessageItem lastSent, out bool more, out bool async)
        {
            more = false;
            // With nothing in flight, the line is marked as unsolicited input rather than an
            // answer.
            async = lastSent == null;
            int end = inputBuffer.IndexOf('\r');
            // Returns the text left after the first line, or null when no '\r' has arrived yet, so
            // a partial reply waits in the buffer.
            return end < 0 ? null : inputBuffer.Substring(end + 1);
        }
    }

    public class MessageQueueTests
    {
        static void WaitFor(Func<bool> done)
        {
            // Polls every 10 ms for up to 3 seconds.
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(10);
            Assert.True(done());
        }

        static LineHandler Open(FakeComms comms, int retries = 1, int ping = 0)
        {
            var h = new LineHandler(retries, ping);
            h.Initialize(comms);
            h.Connect();
            Assert.True(h.IsReady);
            return h;
        }

        [Fact]
        public void SendsInOrderOneAtATimeThenPolls()
        {
            var comms = new FakeComms();
            using (var h = Open(comms))
            {
                Assert.Equal(new[] { true }, h.Status);
                // Becoming ready with an empty queue triggers one poll.
                Assert.Equal(1, h.Polls); // idle once ready
                h.Add("A"); h.Add("B"); h.Add("C");
                Assert.Equal(new[] { "A" }, comms.SentNow());
                comms.Reply("a\r");
                Assert.Equal(new[] { "A", "B" }, comms.SentNow());
                // "b" answers B and C is sent; the "c" stays buffered until the next "\r"
                // completes it, after which the empty queue polls again.
                comms.Reply("b\rc"); // a partial reply does not move the queue
                Assert.Equal(new[] { "A", "B", "C" }, comms.SentNow());
                comms.Reply("\r");
                Assert.Equal(2, h.Polls);
            }
        }

        [Fact]
        public void ImmediateGoesAheadAndSingleTagWaitsOnce()
        {
            var comms = new FakeComms();
            using (var h = Open(comms))
            {
                h.Add("A");
                h.Add("S", BlockTagsType.SINGLE);
                h.Add("S", BlockTagsType.SINGLE);
                h.Add("N"); h.Add("N");
                h.Immediate("X");
                for (int i = 0; i < 5; i++) comms.Reply("ok\r");
                // X goes out ahead of the queued items. The second SINGLE "S" is dropped because
                // an identical one is already waiting.
                Assert.Equal(new[] { "A", "X", "S", "N", "N" }, comms.SentNow());
                h.Add("S", BlockTagsType.SINGLE); // none waiting now, so it is queued
                Assert.Equal("S", comms.SentNow().Last());
            }
        }

        [Fact]
        public void LostReplyIsRetriedThenGivenUpAndLinkRemade()
        {
            var comms = new FakeComms();
            using (var h = Open(comms, retries: 2))
            {
                // With 2 retries and a 60 ms timeout, A is sent three times and then given up. The
                // link is dropped and remade, and B goes out on the new link.
                h.Add("A", timeout: 60); h.Add("B");
                WaitFor(() => comms.Connects == 2 && h.IsReady);
                // A went out three times, was dropped, and B goes on the new link.
                Assert.Equal(new[] { "A", "A", "A", "B" }, comms.SentNow());
                Assert.Equal(new[] { true, false, true }, h.Status);
                comms.Reply("b\r");
                h.Disconnect();
                Thread.Sleep(150);
                // After an explicit Disconnect, no reconnect follows, even after three times the
                // reconnect delay.
                Assert.Equal(2, comms.Connects); // no reconnect after Disconnect
                Assert.False(h.IsReady);
            }
        }

        [Fact]
        public void DroppedLinkResendsUnansweredMessage()
        {
            var comms = new FakeComms();
            using (var h = Open(comms))
            {
                h.Add("A"); h.Add("B");
                comms.Drop();
                Assert.False(h.IsReady);
                WaitFor(() => h.IsReady);
                comms.Reply("b\r");
                // On the new link, B is sent before A goes out again; A was never answered, so it
                // is not lost with the link.
                Assert.Equal(new[] { "A", "B", "A" }, comms.SentNow());
            }
        }

        [Fact]
        public void SpacedModeStillTimesOutByteMessages()
        {
            var comms = new FakeComms();
            var h = new LineHandler(2, 0);
            // The third argument turns on the mode the test name calls spaced. Byte-array messages
            // must still time out and be retried, so A is sent three times with 2 retries.
            h.Initialize(comms, false, true);
            h.Connect();
            using (h)
            {
                h.Add(Encoding.ASCII.GetBytes("A"), timeout: 60);
                WaitFor(() => comms.SentNow().Count(s => s == "A") == 3);
            }
        }

        [Fact]
        public void BaseInputHandlerEndsOnEmptyBuffer()
        {
            var comms = new FakeComms();
            using (var h = new MessageHandler.MessageHandler())
            {
                h.Initialize(comms);
                h.Connect();
                // With the base handler, a reply must be consumed and the call must return; if
                // input handling does not stop on an empty buffer, Reply never returns and Wait
                // gives up after 2 seconds.
                Assert.True(System.Threading.Tasks.Task.Run(() => comms.Reply("x\r")).Wait(2000));
            }
        }

        [Fact]
        public void HeartbeatWhenQuiet()
        {
            var comms = new FakeComms();
            using (var h = Open(comms, ping: 40))
            {
                // With a 40 ms ping period and nothing sent, the heartbeat hook must fire
                // repeatedly.
                WaitFor(() => h.Heartbeats >= 2);
            }
        }
    }
}
