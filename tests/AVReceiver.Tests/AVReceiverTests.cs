using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Xunit;

namespace AVReceiver.Tests
{
    /// <summary>
    /// The receiver stand-in on 127.0.0.1:50000 and the driver as the host creates and connects it.
    /// </summary>
    public class AvrFixture : IDisposable
    {
        public readonly ReceiverStandIn.Receiver Receiver = new ReceiverStandIn.Receiver("127.0.0.1");
        public readonly AVReceiver_JBL_MA510_IP.AVReceiver_JBL_MA510_IP Driver;
        public readonly AAVReceiverProtocol Protocol;
        /// <summary>
        /// Passed to Initialize below; the Zone2 overrides in the tests act on this zone, whose
        /// VolumePercent they assert.
        /// </summary>
        public readonly AAvrZone Zone = new AAvrZone { Name = "Zone2" };
        /// <summary>
        /// Incremented with Interlocked in the VolumeChanged handler; tests compare it before and
        /// after a command because earlier tests have already counted events.
        /// </summary>
        public int ZoneVolumeEvents;
        /// <summary>
        /// Locked both in the StateChanged handler and in Last, so a read never meets a list being
        /// appended to.
        /// </summary>
        private readonly List<KeyValuePair<AvrStateObjects, object>> _events = new List<KeyValuePair<AvrStateObjects, object>>();

        public AvrFixture()
        {
            Receiver.Start();
            Driver = ABasicAVReceiver.Create<AVReceiver_JBL_MA510_IP.AVReceiver_JBL_MA510_IP>("127.0.0.1", 50000);
            Protocol = Driver.ReceiverProtocol;
            Protocol.StateChanged += (state, value) => { lock (_events) _events.Add(new KeyValuePair<AvrStateObjects, object>(state, value)); };
            Zone.VolumeChanged += z => Interlocked.Increment(ref ZoneVolumeEvents);
            // The zone must be registered before Connect, or the zone overrides would have nothing
            // to act on.
            Protocol.Initialize(new AvrZoneData { AvrZone = { Zone } });
            Driver.Connect();
            // If the driver never connects, Wait fails here, so constructing the fixture fails and
            // every test in the collection fails with it.
            AVReceiverTests.Wait(() => Protocol.IsConnected, "connected");
        }

        /// <summary>
        /// The value of the last event of this kind, null when none came.
        /// </summary>
        public object Last(AvrStateObjects state)
        {
            lock (_events) return _events.Where(e => e.Key == state).Select(e => e.Value).LastOrDefault();
        }

        public void Dispose()
        {
            Protocol.Dispose();
            Receiver.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one AvrFixture for every class in this collection and runs those tests one at a
    /// time, so port 50000 is bound only once.
    /// </summary>
    [CollectionDefinition("Receiver port 50000")]
    public class ReceiverCollection : ICollectionFixture<AvrFixture> { }

    [Collection("Receiver port 50000")]
    public class AVReceiverTests
    {
        private readonly AvrFixture _f;
        private readonly AAVReceiverProtocol _p;

        public AVReceiverTests(AvrFixture fixture)
        {
            _f = fixture;
            _p = fixture.Protocol;
        }

        /// <summary>
        /// Polls the condition for up to 5 s, then fails naming what was awaited.
        /// </summary>
        internal static void Wait(Func<bool> condition, string what)
        {
            // Polls every 20 ms. The condition is evaluated once more after the loop, so a
            // condition that turns true right at the deadline still passes.
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        private void WaitStored(char command, int value)
        {
            // The failure message includes the value stored at that moment, for example "'V' = 39
            // (is 38)".
            Wait(() => Stored(command) == value, "'" + command + "' = " + value + " (is " + Stored(command) + ")");
        }

        private int Stored(char command)
        {
            byte[] value = _f.Receiver.Value(command);
            // The first byte is read as unsigned 0-255. -1 (nothing stored) never equals a byte,
            // so WaitStored keeps waiting until a set arrives.
            return value == null || value.Length == 0 ? -1 : value[0];
        }

        private Volume LastVolume()
        {
            // Null before any Volume event, which is why the first wait in the volume and mute
            // tests checks for null.
            return (Volume)_f.Last(AvrStateObjects.Volume);
        }

        [Fact]
        public void Connect_RaisesConnectedEvent()
        {
            // The Connection event's value is a boxed bool, compared here with a boxed true.
            Assert.Equal(true, _f.Last(AvrStateObjects.Connection));
            Assert.True(_p.IsConnected);
        }

        [Fact]
        public void Power_OnAndOff()
        {
            _p.PowerOn();
            WaitStored('O', 1);
            Wait(() => "ON".Equals(_f.Last(AvrStateObjects.Power)), "power ON event");
            _p.PowerOff();
            WaitStored('O', 0);
            Wait(() => "OFF".Equals(_f.Last(AvrStateObjects.Power)), "power OFF event");
        }

        [Fact]
        public void Mute_OnOffAndToggle()
        {
            _p.MuteOn();
            WaitStored('M', 1);
            Wait(() => LastVolume() != null && LastVolume().MuteIsOn, "mute on event");
            _p.MuteOff();
            WaitStored('M', 0);
            Wait(() => !LastVolume().MuteIsOn, "mute off event");
            // Mute() toggles, so its result depends on the state left by MuteOff: stored 0 becomes
            // 1, and the next call turns it back to 0.
            _p.Mute();
            WaitStored('M', 1);
            Wait(() => LastVolume().MuteIsOn, "toggled mute on event");
            _p.Mute();
            WaitStored('M', 0);
        }

        [Fact]
        public void Volume_SetAndRamp()
        {
            // 40 % of the amplifier's 0-99 is 39.6, sent truncated.
            _p.SetVolume(40);
            WaitStored('V', 39);
            Wait(() => LastVolume() != null && LastVolume().VolumeIs == 39, "volume 39 event");

            _p.PressVolumeUp();
            // The ramp keeps stepping after the set to 39 until ReleaseVolume, so 42 is reached
            // only by repeated steps.
            Wait(() => Stored('V') >= 42, "ramp to 42");
            _p.ReleaseVolume();
            int stopped = Stored('V');
            Thread.Sleep(400); // two ramp periods: no step may follow the release
            // One more step is tolerated, because a step may already be on its way when the
            // release is issued.
            Assert.InRange(Stored('V'), stopped, stopped + 1);
        }

        [Fact]
        public void Bass_SetAndStep()
        {
            // 75 % is level 18 of 0-24, sent as signed +6.
            _p.SetBass(75);
            WaitStored('B', 6);
            Wait(() => "75".Equals(_f.Last(AvrStateObjects.Bass)), "bass 75 event");
            _p.BassUp(CommandAction.Start);
            // One Start step moves the stored level by 1 (6 to 7) and the reported percentage by 5
            // (75 to 80).
            WaitStored('B', 7);
            Wait(() => "80".Equals(_f.Last(AvrStateObjects.Bass)), "bass 80 event");
            _p.BassDown(CommandAction.Start);
            WaitStored('B', 6);
        }

        [Fact]
        public void Treble_SetAndStep()
        {
            // 25 % is level 6 of 0-24, sent as signed -6 (0xFA).
            _p.SetTreble(25);
            // The signed level arrives as a raw byte and Stored reads it unsigned, so -6 compares
            // as 0xFA (250) and -5 as 0xFB.
            WaitStored('T', 0xFA);
            Wait(() => "25".Equals(_f.Last(AvrStateObjects.Treble)), "treble 25 event");
            _p.TrebleUp(CommandAction.Start);
            WaitStored('T', 0xFB);
            Wait(() => "30".Equals(_f.Last(AvrStateObjects.Treble)), "treble 30 event");
            _p.TrebleDown(CommandAction.Start);
            WaitStored('T', 0xFA);
        }

        [Fact]
        public void VideoInput_SendsItsCode()
        {
            _p.SetVideoInput(VideoConnections.DVD1_HDMI1);
            // Video and audio inputs both set command 'I', so these tests overwrite one another's
            // stored value. Each therefore sets its own value before asserting.
            WaitStored('I', 0x02);
        }

        [Fact]
        public void AudioInput_SendsItsCode()
        {
            _p.SetAudioInput(AudioConnections.TV_TwoChannelCoax);
            WaitStored('I', 0x08);
        }

        [Fact]
        public void InputWithNoCode_SendsNothing()
        {
            _p.SetVideoInput(VideoConnections.DVD2_HDMI2);
            // A known value is stored first, so an unchanged 0x03 after the wait shows that
            // nothing was sent for the input with no code.
            WaitStored('I', 0x03);
            _p.SetVideoInput(VideoConnections.CBL2_SAT2_HDMI5); // must not throw
            Thread.Sleep(300);
            Assert.Equal(0x03, Stored('I'));
        }

        [Fact]
        public void ZonePower_SetsPartyMode()
        {
            Assert.True(_p.OverrideZonePowerOn(CommonCommandGroupType.Zone2));
            WaitStored('Y', 1);
            Assert.True(_p.OverrideZonePowerOff(CommonCommandGroupType.Zone2));
            WaitStored('Y', 0);
        }

        [Fact]
        public void ZoneMute_TurnsPartyModeOffAndOn()
        {
            Assert.True(_p.OverrideZoneMuteOn(CommonCommandGroupType.Zone2));
            // Zone mute is the inverse of zone power: muting stores 0 and unmuting stores 1.
            WaitStored('Y', 0);
            Assert.True(_p.OverrideZoneMuteOff(CommonCommandGroupType.Zone2));
            WaitStored('Y', 1);
        }

        [Fact]
        public void ZoneVolume_SetStepAndRamp()
        {
            var zone = CommonCommandGroupType.Zone2;
            int events = _f.ZoneVolumeEvents;
            // 50 % is 49.5 of 0-99, sent truncated; the zone reports 49 %.
            Assert.True(_p.OverrideZoneSetVolume(zone, 50));
            WaitStored('Z', 49);
            Assert.Equal(49u, _f.Zone.VolumePercent);
            // Only an increase is asserted, since the shared fixture has already counted events
            // from earlier tests.
            Assert.True(_f.ZoneVolumeEvents > events);

            Assert.True(_p.OverrideZoneIncrementVolume(zone));
            // One increment moves the stored level by 1 (49 to 50), and the zone percentage
            // follows it to 50.
            WaitStored('Z', 50);
            Assert.Equal(50u, _f.Zone.VolumePercent);

            Assert.True(_p.OverrideZoneVolumeUp(zone, CommandAction.Start));
            Wait(() => _f.Zone.VolumePercent >= 53, "zone ramp to 53 %");
            Assert.True(_p.OverrideZoneVolumeUp(zone, CommandAction.Stop));
            uint stopped = _f.Zone.VolumePercent;
            Wait(() => Stored('Z') >= 53, "ramped zone volume stored");
            Thread.Sleep(400); // two ramp periods: no step may follow the stop
            Assert.InRange(_f.Zone.VolumePercent, stopped, stopped + 1);
        }

        [Fact]
        public void UserAttribute_RunsConsoleCommand()
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            // Console.SetOut is process-wide, so any console output from the driver during this
            // test lands in this writer.
            Console.SetOut(output);
            try
            {
                _p.SetUserAttribute("id", "debug verbose");
                Wait(() => output.ToString().Contains("Debug level set to VERBOSE"), "VERBOSE on the console");
            }
            finally
            {
                // Set back to info while output is still captured, so the INFO message reaches the
                // writer that the final assert checks. This also keeps later tests in the shared
                // fixture out of verbose mode.
                _p.SetUserAttribute("id", "debug info");
                Console.SetOut(original);
            }
            Assert.Contains("Debug level set to INFO", output.ToString());
        }
    }
}
