using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using Janus.Crestron.JBL.MA_Series_Extention;
using Xunit;

namespace Janus.Tests
{
    /// <summary>
    /// The extension driver as the host runs it, against the receiver stand-in.
    /// </summary>
    [Collection("Port50000")]
    public class ExtensionTests
    {
        /// <summary>
        /// For the two modes tested, the byte sent is the mode's position here plus one: Stereo
        /// gives 2 and Height Virtualiser gives 4.
        /// </summary>
        const string MODES = "Direct|Stereo|Surround Upmix|Height Virtualiser|Multichannel Stereo|Mono";
        readonly List<string> _seen = new List<string>();

        /// <summary>
        /// Each committed property as "connected:key=value"; a list as its objects' names joined by '|'.
        /// </summary>
        void Record(ExtensionCommitEventArgs e)
        {
            // Commits can arrive on other threads while WaitFor reads the list, so both sides lock
            // it.
            lock (_seen)
                foreach (var p in e.ChangedProperties)
                    _seen.Add(e.Connected + ":" + p.Key + "=" + (p.ValueObject is ObjectList l
                        ? string.Join("|", l.Objects.Select(o => o.GetValue("Name"))) : p.ValueObject));
        }

        void WaitFor(string entry)
        {
            Func<bool> has = () => { lock (_seen) return _seen.Contains(entry); };
            // Polls every 10 ms for up to about 5 seconds before failing with everything seen so
            // far.
            for (int i = 0; i < 500 && !has(); i++) Thread.Sleep(10);
            lock (_seen) Assert.True(has(), entry + " not in " + string.Join(" ", _seen));
        }

        void Run(Action<Extention_JBL_MA_Series_IP, ReceiverStandIn.Receiver> job)
        {
            using (var receiver = new ReceiverStandIn.Receiver("127.0.0.2"))
            {
                receiver.Start();
                var driver = new Extention_JBL_MA_Series_IP();
                driver.Committed += (s, e) => Record(e);
                try
                {
                    driver.Initialize(IPAddress.Parse("127.0.0.2"), 50000);
                    // Only once this entry appears is the link up and the full list committed, so
                    // jobs never start against a half-initialised driver.
                    WaitFor("True:SurroundModes=" + MODES);
                    job(driver, receiver);
                }
                finally { driver.Dispose(); }
            }
        }

        void ModeShown(Extention_JBL_MA_Series_IP driver, ReceiverStandIn.Receiver receiver, string name, byte code)
        {
            WaitFor("True:CurrentSurroundMode=" + name);
            WaitFor("True:TileStatus=" + name);
            Assert.Equal(new[] { code }, receiver.Value('S'));
            Assert.Equal(name, driver.GetProperty("CurrentSurroundMode").ValueObject);
        }

        [Fact]
        public void Initialize_ConnectedCommitFillsSurroundList()
        {
            Run((driver, receiver) => Assert.Equal(6, ((ObjectList)driver.GetProperty("SurroundModes").ValueObject).Objects.Count));
        }

        [Fact]
        public void ListButtonCommand_ChangesModeAndLabel()
        {
            Run((driver, receiver) =>
            {
                Assert.Equal(OperationResultCode.Success, driver.ExecuteCommand("SetSurroundMode", "Stereo").Code);
                ModeShown(driver, receiver, "Stereo", 2);
            });
        }

        [Fact]
        public void PoSetSurroundSoundMode_ChangesModeAndLabel()
        {
            Run((driver, receiver) =>
            {
                driver.PoSetSurroundSoundMode("Height Virtualiser");
                ModeShown(driver, receiver, "Height Virtualiser", 4);
            });
        }
    }
}
