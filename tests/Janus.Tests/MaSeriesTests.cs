/*
 * Drives MaSeries over an in-memory link and records its digital, analog and string callbacks as
 * "D1=1", "A1=26478", "S9=Stereo". The answers here take the shape '#', a command letter, a status
 * byte (0 when normal), a data length, the data bytes and '\r'. The tests check frame splitting
 * and joining across reads, resync after a bad terminator, ignoring error answers, and the poll
 * order. Open connects and answers the first frame before each test.
 */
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
        /// <summary>
        /// Latin1 maps each byte 0–255 to the char with the same code, so frames with bytes above
        /// 127 keep their exact values in both directions.
        /// </summary>
        class AmpComms : CommsInterface
        {
            public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
            public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
            public readonly List<string> Sent = new List<string>();
            public bool IsConnected { get; private set; }
            public int Port { get { return 50000; } }
            public string RemoteAddress { get { return "127.0.0.2"; } }
            public string LocalAddress { get { return "127.0.0.2"; } }

            /// <summary>
            /// Raises the status event synchronously, so the amp sends its first frame before
            /// CreateConnection returns.
            /// </summary>
            public void Connect() { IsConnected = true; onConnectionStatusChanged(true); }
            public void Disconnect() { if (IsConnected) { IsConnected = false; onConnectionStatusChanged?.Invoke(false); } }
            public void SendData(byte[] d) { lock (Sent) Sent.Add(Encoding.Latin1.GetString(d)); }
            public void SendDataASync(byte[] d) { SendData(d); }
            /// <summary>
            /// Feeds bytes to the amp on the caller's thread, so its callbacks have run by the time
            /// Receive returns.
            /// </summary>
            public void Receive(string text) { onReceivedFromNetwork(Encoding.Latin1.GetBytes(text)); }
            public string Last() { lock (Sent) return Sent.Last(); }
            public void Dispose() { }
        }

        /// <summary>
        /// Every callback as "D1=1", "A1=26478", "S9=Stereo".
        /// </summary>
        static List<string> Record(MaSeries amp)
        {
            var seen = new List<string>();
            amp.DigitalOutCallbackFn = (j, v) => { lock (seen) seen.Add("D" + j + "=" + v); };
            amp.AnalogOutCallbackFn = (j, v) => { lock (seen) seen.Add("A" + j + "=" + v); };
            amp.StrOutCallbackFn = (j, v) => { lock (seen) seen.Add("S" + j + "=" + v); };
            return seen;
        }

        static MaSeries Open(AmpComms comms, out List<string> seen)
        {
            var amp = new MaSeries();
            seen = Record(amp);
            amp.CreateConnection(comms);
            // The first frame sent after connecting; answering it with data 1 must set digital
            // join 10.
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
                // Without the terminator the frame is incomplete, so nothing is reported yet.
                Assert.Equal(before, seen.Count);
                comms.Receive("(\r");
                // '(' is byte 40, scaled from 0..99 to 0..65535: 40 × 65535 / 99 = 26478.8,
                // truncated to 26478.
                Assert.Contains("A1=" + (int)(40 * 65535.0 / 99), seen);
            }
        }

        [Fact]
        public void BadTerminator_FrameDroppedAndNextFound()
        {
            var comms = new AmpComms();
            using (Open(comms, out var seen))
            {
                // 'X' stands where '\r' should be, so the power frame is dropped and parsing
                // resumes at the next '#', whose value 2 reports "Stereo".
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
                // Nonzero status bytes with length 0 mark error answers, which must set neither
                // join.
                comms.Receive("#O\x85\0\r#M\x83\0\r");
                Assert.DoesNotContain(seen, s => s.StartsWith("D1=") || s.StartsWith("D3="));
                comms.Receive("#O\0\x01\0\r");
                // The same answer with data 0 sets join 2 instead of join 1.
                Assert.Contains("D2=1", seen);
            }
        }

        [Fact]
        public void Poll_HighEveryRound_LowOncePerCycle()
        {
            var comms = new AmpComms();
            using (var amp = Open(comms, out var seen))
            {
                var polled = new StringBuilder();
                // Three rounds of eight polls. Each poll is answered with status 0 and one data
                // byte 0, so the amp moves on to the next letter.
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
    }
}
