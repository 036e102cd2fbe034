using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Janus.Comms;
using Janus.Crestron.JBL.MA_Series;
using Xunit;

namespace Janus.Tests
{
    /// <summary>
    /// MaSeries over an in-memory link: answers go in through JBL_MA_MsgHandler and come out as joins.
    /// </summary>
    public class MaSeriesTests
    {
        class AmpComms : CommsInterface
        {
            public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
            public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
            public readonly List<string> Sent = new List<string>();
            public bool IsConnected { get; private set; }
            public int Port { get { return 50000; } }
            public string RemoteAddress { get { return "127.0.0.2"; } }
            public string LocalAddress { get { return "127.0.0.2"; } }

            public void Connect() { IsConnected = true; onConnectionStatusChanged(true); }
            public void Disconnect() { if (IsConnected) { IsConnected = false; onConnectionStatusChanged?.Invoke(false); } }
            public void SendData(byte[] d) { lock (Sent) Sent.Add(Encoding.Latin1.GetString(d)); }
            public void SendDataASync(byte[] d) { SendData(d); }
            public void Receive(string text) { onReceivedFromNetwork(Encoding.Latin1.GetBytes(text)); }
            public string Last() { lock (Sent) return Sent.Last(); }
            public void Dispose() { }
        }

        /// <summary>
        /// Every callback as "D1=1", "A1=26478", "S9=Stereo".
        /// </summary>
        internal static List<string> Record(MaSeries amp)
        {
            var seen = new List<string>();
            amp.DigitalOutCallbackFn = (j, v) => { lock (seen) seen.Add("D" + j + "=" + v); };
            amp.AnalogOutCallbackFn = (j, v) => { lock (seen) seen.Add("A" + j + "=" + v); };
            amp.StrOutCallbackFn = (j, v) => { lock (seen) seen.Add("S" + j + "=" + v); };
            return seen;
        }

        internal static void WaitFor(List<string> seen, string entry)
        {
            for (int i = 0; i < 500 && !Has(seen, entry); i++) Thread.Sleep(10);
            Assert.True(Has(seen, entry), entry + " not in " + string.Join(" ", Snapshot(seen)));
        }

        static bool Has(List<string> seen, string entry) { return Snapshot(seen).Contains(entry); }
        static string[] Snapshot(List<string> seen) { lock (seen) return seen.ToArray(); }

        static MaSeries Open(AmpComms comms, out List<string> seen)
        {
            var amp = new MaSeries();
            seen = Record(amp);
            amp.CreateConnection(comms);
            Assert.Equal("#P\x01\xF0\r", comms.Last());
            comms.Receive("#P\0\x01\x01\r");
            Assert.Contains("D10=1", seen);
            return amp;
        }

        [Fact]
        public void TwoFramesInOneRead_BothReported()
        {
            var comms = new AmpComms();
            using (Open(comms, out var seen))
            {
                comms.Receive("#O\0\x01\x01\r#M\0\x01\x01\r");
                Assert.Contains("D1=1", seen);
                Assert.Contains("D3=1", seen);
            }
        }

        [Fact]
        public void FrameSplitOverTwoReads_ReportedOnceWhole()
        {
            var comms = new AmpComms();
            using (Open(comms, out var seen))
            {
                int before = seen.Count;
                comms.Receive("#V\0\x01");
                Assert.Equal(before, seen.Count);
                comms.Receive("(\r");
                Assert.Contains("A1=" + (int)(40 * 65535.0 / 99), seen);
            }
        }

        [Fact]
        public void BadTerminator_FrameDroppedAndNextFound()
        {
            var comms = new AmpComms();
            using (Open(comms, out var seen))
            {
                comms.Receive("#O\0\x01\x01X#S\0\x01\x02\r");
                Assert.DoesNotContain("D1=1", seen);
                Assert.Contains("S9=Stereo", seen);
            }
        }

        [Fact]
        public void ErrorAnswer_NoState()
        {
            var comms = new AmpComms();
            using (Open(comms, out var seen))
            {
                comms.Receive("#O\x85\0\r#M\x83\0\r");
                Assert.DoesNotContain(seen, s => s.StartsWith("D1=") || s.StartsWith("D3="));
                comms.Receive("#O\0\x01\0\r");
                Assert.Contains("D2=1", seen);
            }
        }

        [Fact]
        public void SetInput_SendsModelCode_UnknownNameSendsNothing()
        {
            var comms = new AmpComms();
            using (var amp = Open(comms, out var seen))
            {
                amp.SetInput("HDMI2");
                Assert.Equal("#I\x01\x03\r", comms.Last());
                comms.Receive("#I\0\x01\x03\r");
                Assert.Contains("S7=HDMI2", seen);
                int sent = comms.Sent.Count;
                Assert.Throws<KeyNotFoundException>(() => amp.SetInput("HDMI5"));
                Assert.Equal(sent, comms.Sent.Count);
            }
        }

        [Fact]
        public void Poll_HighEveryRound_LowOncePerCycle()
        {
            var comms = new AmpComms();
            using (var amp = Open(comms, out var seen))
            {
                var polled = new StringBuilder();
                for (int i = 0; i < 24; i++)
                {
                    amp.Poll();
                    string frame = comms.Last();
                    polled.Append(frame[1]);
                    comms.Receive("#" + frame[1] + "\0\x01\0\r");
                }
                // Highs: power, mute, volume, volume min, surround mode, audio mode, channel volumes.
                Assert.Equal("OMVNSDHI" + "OMVNSDHI" + "OMVNSDHX", polled.ToString());
            }
        }

        [Fact]
        public void PollerCycle_StandardBeforeLow()
        {
            var items = new Dictionary<string, int> { { "c", -1 }, { "A", 1 }, { "s", 0 }, { "B", 1 } };
            Assert.Equal(new[] { "A", "B", "s", "A", "B", "c" }, Poller.Poller.Cycle(items));
        }
    }

    [Collection("Port50000")]
    public class MaSeriesReceiverTests
    {
        [Fact]
        public void LinkedToStandIn_ConnectsPollsAndAnswers()
        {
            using (var receiver = new ReceiverStandIn.Receiver("127.0.0.2"))
            {
                receiver.Start();
                using (var amp = new MaSeries())
                {
                    var seen = MaSeriesTests.Record(amp);
                    amp.CreateTCPConnection("127.0.0.2", 50000);
                    MaSeriesTests.WaitFor(seen, "D10=1");
                    MaSeriesTests.WaitFor(seen, "D2=1");   // first poll: power, still off
                    amp.SetPower("ON");
                    MaSeriesTests.WaitFor(seen, "D1=1");
                    amp.SetMuteOn();
                    MaSeriesTests.WaitFor(seen, "D3=1");
                    amp.SetMuteToggle();
                    MaSeriesTests.WaitFor(seen, "D4=1");
                    amp.SetVolume(65535);
                    MaSeriesTests.WaitFor(seen, "A1=65535");
                    amp.SetInput("OPTICAL");
                    MaSeriesTests.WaitFor(seen, "S7=OPTICAL");
                    amp.SetSurroundDecodingMode("Mono");
                    MaSeriesTests.WaitFor(seen, "S9=Mono");
                }
            }
        }
    }
}
