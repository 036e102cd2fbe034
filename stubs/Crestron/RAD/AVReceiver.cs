// Stand-in for the control system's SDK host (Crestron.RAD) for AV receiver drivers: it creates the
// driver with its address and port, hands the driver data (zones) to the protocol, and raises one event
// with everything the protocol reports.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;

namespace Crestron.RAD.Common.Enums
{
    public enum AudioConnections
    {
        TV_TwoChannelCoax,
        TV_TwoChannelOptical,
        CD_TwoChannelAnalog,
        AUX_TwoChannelAnalog,
        TwoChannelBluetooth,
        TwoChannelNetwork,
        TwoChannelPhono,
        Zone1
    }

    public enum VideoConnections
    {
        Auxiliary,
        DVD1_HDMI1,
        DVD2_HDMI2,
        CBL_SAT1_HDMI3,
        CBL1_SAT1_HDMI4,
        CBL2_SAT2_HDMI5,
        CBL2_SAT2_HDMI6
    }

    public enum CommonCommandGroupType
    {
        Zone1,
        Zone2,
        Zone3
    }

    public enum CommandAction
    {
        Start,
        Stop
    }

    /// <summary>
    /// What an event from the protocol reports.
    /// </summary>
    public enum AvrStateObjects
    {
        Connection,
        Power,
        Volume,
        Bass,
        Treble
    }
}

namespace Crestron.RAD.DeviceTypes.RADAVReceiver
{
    /// <summary>
    /// A receiver driver as the host holds it. Create sets the address and port before the driver's
    /// constructor body runs.
    /// </summary>
    public abstract class ABasicAVReceiver
    {
        [ThreadStatic]
        private static string _nextAddress;
        [ThreadStatic]
        private static int _nextPort;

        protected ABasicAVReceiver()
        {
            Address = _nextAddress;
            Port = _nextPort;
            Transport = new TcpTransport();
        }

        public static T Create<T>(string address, int port) where T : ABasicAVReceiver, new()
        {
            _nextAddress = address;
            _nextPort = port;
            return new T();
        }

        public string Address { get; protected set; }

        public int Port { get; protected set; }

        protected ATransportDriver Transport { get; set; }

        public AAVReceiverProtocol ReceiverProtocol { get; protected set; }

        /// <summary>
        /// Connect, Disconnect and Reconnect do nothing in this stub, so no transport is opened,
        /// whereas the SDK's receiver connects its transport.
        /// </summary>
        public virtual void Connect()
        {
        }

        public virtual void Disconnect()
        {
        }

        public virtual void Reconnect()
        {
        }
    }

    public class AAvrZone
    {
        private uint _volumePercent;

        public event Action<AAvrZone> VolumeChanged;

        public string Name { get; set; }

        public uint VolumePercent
        {
            get { return _volumePercent; }
            set
            {
                _volumePercent = value;
                var handler = VolumeChanged;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }
    }

    /// <summary>
    /// The driver data the host hands to Initialize: the extra zones.
    /// </summary>
    public class AvrZoneData
    {
        public List<AAvrZone> AvrZone = new List<AAvrZone>();
    }

    public class Volume
    {
        public bool MuteIsOn { get; set; }
        public uint VolumeIs { get; set; }

        public override string ToString()
        {
            return "Volume " + VolumeIs + "%" + (MuteIsOn ? ", muted" : "");
        }
    }

    public abstract class AAVReceiverProtocol : IDisposable
    {
        /// <summary>
        /// Everything the protocol reports: connection, power, volume, bass and treble.
        /// </summary>
        public event Action<AvrStateObjects, object> StateChanged;

        protected AAVReceiverProtocol(ISerialTransport transport, byte id)
        {
            Transport = transport;
            Id = id;
        }

        public ISerialTransport Transport { get; private set; }
        public byte Id { get; private set; }
        public AvrZoneData AvrZoneData { get; private set; }
        public bool EnableLogging { get; set; }
        public bool IsConnected { get; protected set; }
        public uint MaxVolume { get; protected set; }

        public virtual void Initialize(object driverData)
        {
            AvrZoneData = driverData as AvrZoneData;
        }

        public virtual void Dispose()
        {
        }

        public void Log(string message)
        {
            CrestronConsole.PrintLine(message);
        }

        protected void FireEvent(AvrStateObjects state, object value)
        {
            var handler = StateChanged;
            if (handler != null)
            {
                handler(state, value);
            }
        }

        protected void ConnectionChanged(bool connection)
        {
            FireEvent(AvrStateObjects.Connection, connection);
        }

        protected void DeConstructPower(string response)
        {
            FireEvent(AvrStateObjects.Power, response);
        }

        protected void DeConstructBass(string response)
        {
            FireEvent(AvrStateObjects.Bass, response);
        }

        protected void DeConstructTreble(string response)
        {
            FireEvent(AvrStateObjects.Treble, response);
        }

        #region commands
        /// <summary>
        /// Every command has an empty body here, so a protocol that does not override one sends
        /// nothing; the SDK's base protocol builds and sends these commands itself.
        /// </summary>
        public virtual void PowerOn() { }
        public virtual void PowerOff() { }
        public virtual void Mute() { }
        public virtual void MuteOn() { }
        public virtual void MuteOff() { }
        public virtual void SetVolume(uint volume) { }
        public virtual void PressVolumeUp() { }
        public virtual void PressVolumeDown() { }
        public virtual void ReleaseVolume() { }
        public virtual void SetBass(int bass) { }
        public virtual void BassUp(CommandAction action) { }
        public virtual void BassDown(CommandAction action) { }
        public virtual void SetTreble(int treble) { }
        public virtual void TrebleUp(CommandAction action) { }
        public virtual void TrebleDown(CommandAction action) { }
        public virtual void SetVideoInput(VideoConnections videoConnection) { }
        public virtual void SetAudioInput(AudioConnections audioConnection) { }
        public virtual void SetUserAttribute(string attributeId, string attributeValue) { }
        #endregion

        #region zone commands (false: not handled by the driver)
        public virtual bool OverrideZoneIncrementVolume(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneDecrementVolume(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneMute(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneMuteOn(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneMuteOff(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZonePowerToggle(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZonePowerOn(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZonePowerOff(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneSetVideoInputSource(CommonCommandGroupType zone, VideoConnections input) { return false; }
        public virtual bool OverrideZoneSetAudioInputSource(CommonCommandGroupType zone, AudioConnections input) { return false; }
        public virtual bool OverrideZoneSetVolume(CommonCommandGroupType zone, uint volume) { return false; }
        public virtual bool OverrideZoneVolumeUp(CommonCommandGroupType zone, CommandAction action) { return false; }
        public virtual bool OverrideZoneVolumeDown(CommonCommandGroupType zone, CommandAction action) { return false; }
        #endregion
    }
}
