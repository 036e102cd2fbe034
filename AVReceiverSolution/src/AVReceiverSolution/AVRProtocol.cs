/*
 * Adapts the framework's AV receiver protocol to a MaSeries object that handles all device traffic
 * over its own TCP connection, so the framework transport is stopped. Framework commands for
 * power, mute, volume, tone, inputs and zones become MaSeries calls, with percent values rescaled
 * to device ranges. Feedback comes back through three callbacks attached in Initialize. These
 * update the shared _volume and _mute state and raise framework events. Initialize must run before
 * any command or connection call, because it creates the MaSeries instance that everything else
 * uses.
 */
using System.Collections.Generic;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Janus.Crestron.JBL.MA_Series;
using Janus.Debug;
using Janus.Poller;
using Janus.Utils;
using System;

namespace AVReceiverSolution
{
  public class AVRProtocol : AAVReceiverProtocol
  {
    #region instances
    /// <summary>
    /// One static logger shared by every AVRProtocol instance.
    /// </summary>
    protected static readonly Debug DBG = new Debug("Janus.Crestron.JBL.MA_Series.MaSeries");

    /// <summary>
    /// Null until Initialize creates it. Commands call it directly, while the doConnect,
    /// doDisconnect and doReconnect methods check it for null first.
    /// </summary>
    public MaSeries instance;

    /// <summary>
    /// Splits the console text on spaces and passes all tokens to Debug.ConsoleCommand only when
    /// the first token contains "debug" in any letter case. For example, "Debug level 3" gives
    /// ["Debug","level","3"]; any other text is ignored. An empty string still splits into one
    /// empty token, so reading parts[0] does not throw.
    /// </summary>
    public void ConsoleCommand(Crestron.SimplSharp.SimplSharpString cmd)
    {
      string[] parts = cmd.ToString().Split(' ');
      if (parts[0].ToLower().Contains("debug"))
      {
        Debug.ConsoleCommand(parts);
      }
    }
    #endregion

    #region 'global' variables
    protected string _ipAddress;
    protected uint[] _volume; // zone no - 1, so index 0 = zone 1
    /// <summary>
    /// Last mute state reported by the device. Mute feedback and main volume feedback both put it
    /// in every Volume event, so neither event loses the other's half of the state.
    /// </summary>
    protected bool _mute;

    /// <summary>
    /// Maps framework audio sources to the input names passed to MaSeries.SetInput. SetAudioInput
    /// ignores any source that is not listed here.
    /// </summary>
    protected readonly Dictionary<AudioConnections, string> audioSourceLookup;

    /// <summary>
    /// Maps framework video sources to input names. Audio and video both end up in the same
    /// SetInput call, keyed by name.
    /// </summary>
    protected readonly Dictionary<VideoConnections, string> videoSourceLookup;
    
    /// <summary>
    /// First entry of the framework zone list, or null when none could be read in Initialize. Zone
    /// 2 volume feedback writes to it only when it is set.
    /// </summary>
    private AAvrZone _zone2;
    #endregion

    #region ctor/initialize/dispose

    /// <summary>
    /// Keeps only the IP address for later. The device connection itself is opened in Initialize.
    /// </summary>
    public AVRProtocol(TcpTransport transport, byte id, string ipAddress, int port)
      : base(transport, id)
    {
      audioSourceLookup = new Dictionary<AudioConnections, string>
                            {
                                { AudioConnections.TV_TwoChannelCoax, "COAX" },
                                { AudioConnections.TV_TwoChannelOptical, "OPTICAL" },
                                { AudioConnections.CD_TwoChannelAnalog, "ANALOG1" },
                                { AudioConnections.AUX_TwoChannelAnalog, "ANALOG2" },
                                { AudioConnections.TwoChannelBluetooth, "BLUETOOTH" },
                                { AudioConnections.TwoChannelNetwork, "NETWORK" },
                                { AudioConnections.TwoChannelPhono, "PHONO" },
                                { AudioConnections.Zone1, "FOLLOW ZONE 1" },
                              };
      
      videoSourceLookup = new Dictionary<VideoConnections, string>
                            {
                              { VideoConnections.Auxiliary, "ARC" },
                              { VideoConnections.DVD1_HDMI1, "HDMI1" },
                              { VideoConnections.DVD2_HDMI2, "HDMI2" },
                              { VideoConnections.CBL_SAT1_HDMI3, "HDMI3" },
                              { VideoConnections.CBL1_SAT1_HDMI4, "HDMI4" },
                              { VideoConnections.CBL2_SAT2_HDMI5, "HDMI5" },
                              { VideoConnections.CBL2_SAT2_HDMI6, "HDMI6" }
                            };

      // The transport is not used; all communication is handled by the MaSeries instance.
      transport.Stop();
      _ipAddress = ipAddress;

      DBG.d("IP Addresse " + ipAddress);
    }

    /// <summary>
    /// Order matters here: the MaSeries instance, the _volume array and the three feedback handlers
    /// all exist before CreateTCPConnection. That way the handlers, and the state they write, are
    /// in place when the connection starts.
    /// </summary>
    public override void Initialize(object driverData)
    {
      base.Initialize(driverData);

      instance = new MaSeries();
      DBG.d("Initialize Started");
      try
      {
        // One slot per framework zone plus one, so a list of one zone gives length 2. If the zone
        // data cannot be read, the catch falls back to a single slot. That is enough, because the
        // code here only reads and writes index 0.
        _volume = new uint[AvrZoneData.AvrZone.Count + 1];
        DBG.d("Initialize volume");
      }
      catch
      {
        _volume = new uint[1];
        DBG.e("Initialize catch volume");
      }

      instance.DigitalOutCallbackFn = digitalFeedbackProc;
      instance.AnalogOutCallbackFn = analogFeedbackProc;
      instance.StrOutCallbackFn = stringFeedbackProc;

      // The device connection always uses port 50000 with the address given to the constructor.
      instance.CreateTCPConnection(_ipAddress, 50000);
      DBG.e("IP Address " + _ipAddress);
      MaxVolume = 99;
      try
      {
        // Any exception here, such as an empty or missing zone list, is caught and leaves _zone2
        // null.
        _zone2 = AvrZoneData.AvrZone[0];
        DBG.i("Zone 2 Present");
      }
      catch { DBG.e("No zone 2 Information"); }
    }

    public override void Dispose()
    {
      // Disposes MaSeries only if Initialize created it, then disposes the base protocol.
      if (instance != null)
        instance.Dispose();

      DBG.d("Dispose()");
      base.Dispose();
    }

    /// <summary>
    /// Method hooks custom ILogger implementation if EnableLogging is set
    /// </summary>
    /// <param name="debugObj">Crestron Debug instance</param>
    /// <returns>custom ILogger implementation action</returns>
    private Action<string> _onCheckCustomLogger(Debug debugObj)
    {
      // Hands out the base Log method only while EnableLogging is true; the Debug argument is
      // never read.
      return EnableLogging ? Log : (Action<string>)null;
    }    
    #endregion

    #region callbacks feedback

    /// <summary>
    /// Recevive digital callback
    /// </summary>
    /// <param name="type"></param>
    /// <param name="value"></param>
    private void digitalFeedbackProc(ushort type, ushort value)
    {
      DBG.d("digitalFeedbackProc - Type : " + type + " - Value : " + value);
      // Power and mute each have separate on and off joins that report 1 when active. A 0 on any
      // of those joins is ignored, so state changes only on a 1. CONNECTED is the one join that
      // acts on both values.
      switch (type)
      {
        case MaSeries.DigitalJoin.UNIT_IS_ON:
          if (value == 1)
          {
            DBG.i("MaSeries.DigitalJoin.UNIT_IS_ON ON");
            DeConstructPower("ON");
          }
          break;
        case MaSeries.DigitalJoin.UNIT_IS_OFF:
          if (value == 1)
          {
            DBG.i("Unit Power is set to off");
            DeConstructPower("OFF");
          }
          break;
        case MaSeries.DigitalJoin.MUTE_IS_ON:
          {
            if (value == 1)
            {
              _mute = true;
              DBG.i("Mute state is set to on");
              // Mute events reuse the last main volume in _volume[0], so the framework sees mute
              // change while the volume stays as it was.
              var volFb = new Volume {MuteIsOn = _mute, VolumeIs = _volume[0]};
              FireEvent(AvrStateObjects.Volume, volFb);
            }
            break;
          }
        case MaSeries.DigitalJoin.MUTE_IS_OFF:
          {
            if (value == 1)
            {
              _mute = false;
              DBG.i("Mute state is set to false");
              var volFb = new Volume { MuteIsOn = _mute, VolumeIs = _volume[0] };
              FireEvent(AvrStateObjects.Volume, volFb);
            }
            break;
          }
        case MaSeries.DigitalJoin.CONNECTED:
          DBG.i(string.Format("MaSeries.DigitalJoin.CONNECTED : {0}", value == 1));
          DBG.i("MaSeries.DigitalJoin.CONNECTED");
          // IsConnected is set before ConnectionChanged runs, so anything reacting to the change
          // reads the new state.
          IsConnected = value == 1;
          ConnectionChanged(value == 1);
          break;
      }
    }

    /// <summary>
    /// Recevive analog callback
    /// </summary>
    /// <param name="type"></param>
    /// <param name="value"></param>
    private void analogFeedbackProc(ushort type, ushort value)
    {
      // Maths.Scale gets an input range of 0 to 65535 for volume and 0 to 24 for bass and treble,
      // each mapped onto 0 to 100.
      switch (type)
      {
        case MaSeries.AnalogJoin.VOLUME:
          // The ushort cast truncates, unlike the Math.Ceiling used for outgoing volume, so a
          // scaled 49.99 is stored as 49.
          _volume[0] = (ushort)Maths.Scale(value, 0f, ushort.MaxValue, 0f, 100f);
          var volFb = new Volume { MuteIsOn = _mute, VolumeIs = _volume[0] };
          FireEvent(AvrStateObjects.Volume, volFb);
          break;
        case MaSeries.AnalogJoin.VOLUME_ZONE_2:
          var volFb2 = new Volume
          {
            MuteIsOn = _mute,
            VolumeIs = (uint)Maths.Scale(value, 0f, ushort.MaxValue, 0f, 100f)
          };

          // Zone 2 volume is stored on the framework zone only when one was found in Initialize.
          if (_zone2 != null)
            _zone2.VolumePercent = (uint)Maths.Scale(value, 0f, ushort.MaxValue, 0f, 100f);
          break;
        case MaSeries.AnalogJoin.SET_BASS_LEVEL: //SET_BASS_LEVEL
        try
        {
        DBG.d("BassPercentIs " + value);
        // Math.Ceiling rounds any fraction up before the cast, so a scaled 11.2 is reported as 12.
        var bass = (ushort)Math.Ceiling(Maths.Scale(value, 0f, 24f, 0f, 100f));
        DBG.d("BassPercentIs converted" + bass);
        DeConstructBass(bass.ToString());
        }
        catch
        {
        DBG.e("_zone2 is null");
        }
          break;
          case MaSeries.AnalogJoin.SET_TREBLE_LEVEL: //SET_TREBLE_LEVEL
        try
        {
        DBG.d("TreblePercentIs " + value);
            var treble = (ushort) Math.Ceiling(Maths.Scale(value, 0f, 24f, 0f, 100f));
            DBG.d("TreblePercentIs converted" + treble);
            DeConstructTreble(treble.ToString());
        }
        catch
        {
        DBG.e("_zone2 is null");
        }
          break;
      }
    }

    /// <summary>
    /// Receive string callback
    /// </summary>
    /// <param name="type"></param>
    /// <param name="value"></param>
    private void stringFeedbackProc(ushort type, Crestron.SimplSharp.SimplSharpString value)
    {
    }
    #endregion
  

    #region Collection of NXA commands through NXA protocol layer

    public override void Mute()
    {
      instance.SetMuteToggle();
    }

    public override void MuteOn()
    {
      DBG.i("MuteOn");
      instance.SetMuteOn();
    }

    public override void MuteOff()
    {
      DBG.i("MuteOff");
      instance.SetMuteOff();
    }

    public override void PowerOn()
    {
      DBG.i("PowerOn");
      instance.SetPower("ON");
    }

    public override void PowerOff()
    {
      DBG.i("PowerOff");
      instance.SetPower("OFF");
    }

    /// <summary>
    /// Set main volume.
    /// </summary>
    /// <param name="volume">Required volume percent</param>
    public override void SetVolume(uint volume)
    {
      DBG.i(string.Format("SetVolume - {0}", volume));

      // Maths.Scale maps the 0 to 100 percent onto 0 to 65535. Math.Ceiling then rounds a
      // fractional result up, so 32767.5 becomes 32768 instead of being cut to 32767 by the cast.
      var convertedVol = (ushort)Math.Ceiling(Maths.Scale(volume, 0f, 100.0f, ushort.MinValue, ushort.MaxValue));
      instance.SetVolume(convertedVol);
    }

    public override void PressVolumeUp()
    {
      DBG.i("PressVolumeUp");
      // Starts a ramp on the device; ReleaseVolume sends the matching stop.
      instance.VolumeRampUp();
    }

    public override void PressVolumeDown()
    {
      DBG.i("PressVolumeDown");
      instance.VolumeRampDown();
    }

    public override void ReleaseVolume()
    {
      DBG.i("ReleaseVolume");
      instance.VolumeRampStop();
    }

    public override void SetBass(int action)
    {
      DBG.d("SetBass " + action);
      // The percent is mapped onto the device's 0 to 24 range and rounded up, so a scaled 11.04 is
      // sent as 12. base.SetBass then receives the original percent, not the device value.
      var convertedBass = (ushort)Math.Ceiling(Maths.Scale(action, 0f, 100f, 0f, 24f));
      DBG.d("SetBass converted" + convertedBass);
      instance.SetBass(convertedBass);
      base.SetBass(action);
    }
    
    public override void BassUp(CommandAction action)
    {
      DBG.d("BassUp");
      // Steps the device once, then lets the base class process the same action.
      instance.BassStepUp();
      base.BassUp(action);
    }

    public override void BassDown(CommandAction action)
    {
      DBG.d("BassDown");
      instance.BassStepDown();
      base.BassDown(action);
    }

    public override void SetTreble(int action)
    {
      DBG.d("SetTreble " + action);
      // Uses the same 0 to 24 mapping and upward rounding as SetBass.
      var convertedTreble = (ushort) Math.Ceiling(Maths.Scale(action, 0f, 100f, 0f, 24f));
      DBG.d("SetTreble converted" + convertedTreble);
      instance.SetTreble(convertedTreble);
      base.SetTreble(action);
    }

    public override void TrebleUp(CommandAction action)
    {
      DBG.d("TrebleUp");
      instance.TrebleStepUp();
      base.TrebleUp(action);
    }

    public override void TrebleDown(CommandAction action)
    {
      DBG.d("TrebleDown");
      instance.TrebleStepDown();
      base.TrebleDown(action);
    }

    /// <summary>
    /// Switch to targeted Video Input Source
    /// </summary>
    /// <param name="videoConnection"></param>
    public override void SetVideoInput(VideoConnections videoConnection)
    {
      DBG.i("SetVideoInput Connect: " + videoConnection);
      try
      {
        // Connections missing from the table fail ContainsKey and are skipped, so no command is
        // sent for them.
        if (videoSourceLookup.ContainsKey(videoConnection))
        {
          DBG.i("SetVideoInput : " + videoSourceLookup[videoConnection]);
          DBG.d("SetVideoInput : " + videoSourceLookup[videoConnection]);
          instance.SetInput(videoSourceLookup[videoConnection]);
        }
      }
      catch (KeyNotFoundException)
      {
        DBG.d("SetVideoInput : " + videoConnection);
        DBG.e("SetVideoInput - Invalid Video Connection = " + videoConnection);
      }
    }
    /// <summary>
    /// Switch to targeted Audio Input
    /// </summary>
    /// <param name="audioConnection"></param>
    public override void SetAudioInput(AudioConnections audioConnection)
    {
      DBG.d("SetAudioInput : " + audioConnection);
      try
      {
        // Audio sources go through the same name-based SetInput as video; Zone1, for example,
        // sends the name "FOLLOW ZONE 1".
        if (audioSourceLookup.ContainsKey(audioConnection))
        {
          DBG.d("SetAudioInput : " + audioSourceLookup[audioConnection]);
          instance.SetInput(audioSourceLookup[audioConnection]);
        }
      }
      catch (KeyNotFoundException)
      {
        DBG.e("SetAudioInput - Invalid Audio Connection = " + audioConnection);
      }
    }
    #endregion

    #region zone controls
    /// <summary>
    /// The zone overrides read the zone argument only for logging and return true in every case.
    /// Those that send anything use the MaSeries party-volume and party-mode commands.
    /// </summary>
    public override bool OverrideZoneIncrementVolume(CommonCommandGroupType zone)
    {
      DBG.i("OverrideZoneIncrementVolume");

      instance.SetPartyVolumeStepUp();
      return true;
    }
    public override bool OverrideZoneDecrementVolume(CommonCommandGroupType zone)
    {
      DBG.i("OverrideZoneDecrementVolume");

      instance.SetPartyVolumeStepDown();
      return true;
    }
    public override bool OverrideZoneMute(CommonCommandGroupType zone)
    {
      DBG.d("OverrideZoneMute : " + zone);
      instance.SetPartyModeToggle();
      return true;
    }
    public override bool OverrideZoneMuteOn(CommonCommandGroupType zone)
    {
      DBG.d("OverrideZoneMuteOn : " + zone);
      instance.SetPartyMode(0);
      return true;
    }
    public override bool OverrideZoneMuteOff(CommonCommandGroupType zone)
    {
      DBG.d("OverrideZoneMuteOff : " + zone);
      instance.SetPartyMode(1);
      return true;
    }

    public override bool OverrideZonePowerToggle(CommonCommandGroupType zone)
    {
      DBG.d("OverrideZonePowerToggle : " + zone);
      instance.SetPartyModeToggle();
      return true;
    }

    public override bool OverrideZonePowerOn(CommonCommandGroupType zone)
    {
      DBG.d("OverrideZonePowerOn : " + zone);
      instance.SetPartyModeOn();
      return true;
    }
    public override bool OverrideZonePowerOff(CommonCommandGroupType zone)
    {
      DBG.d("OverrideZonePowerOff : " + zone);
      instance.SetPartyModeOff();
      return true;
    }
   
    public override bool OverrideZoneSetVideoInputSource(CommonCommandGroupType zone, VideoConnections input)
    {
      DBG.d("OverrideZoneSetVideoInputSource : " + input);
      return true;
    }

    public override bool OverrideZoneSetAudioInputSource(CommonCommandGroupType zone, AudioConnections input)
    {
      DBG.d("OverrideZoneSetAudioInputSource : " + input);
      return true;
    }

    public override bool OverrideZoneSetVolume(CommonCommandGroupType zone, uint volume)
    {
      // Uses the same 0 to 100 onto 0 to 65535 mapping and upward rounding as SetVolume, applied
      // to party volume.
      var convertedVol = (ushort)Math.Ceiling(Maths.Scale(volume, 0f, 100.0f, ushort.MinValue, ushort.MaxValue));
      instance.SetPartyVolume(convertedVol);
      return true;
    }

    public override bool OverrideZoneVolumeUp(CommonCommandGroupType zone, CommandAction action)
    {
      DBG.w("OverrideZoneVolumeUp : " + zone + ", " + action);

      // Start begins a ramp and Stop ends it. Any other action sends nothing but still returns
      // true.
      if (action == CommandAction.Start)
        instance.SetPartyVolumeRampUp();
      else if (action == CommandAction.Stop)
        instance.SetPartyVolumeRampStop();

      return true;
    }
    public override bool OverrideZoneVolumeDown(CommonCommandGroupType zone, CommandAction action)
    {
      DBG.w("OverrideZoneVolumeDown : " + zone + ", " + action);

      if (action == CommandAction.Start)
        instance.SetPartyVolumeRampDown();
      else if (action == CommandAction.Stop)
        instance.SetPartyVolumeRampStop();

      return true;
    }
    #endregion

    /// <summary>
    /// The attribute id is only logged. Every non-empty value, whatever the id, is passed whole to
    /// MaSeries.ConsoleCommand.
    /// </summary>
    public override void SetUserAttribute(string attributeId, string attributeValue)
    {
      DBG.i("attributeId" + attributeId );

      // Null or empty values return before anything reaches MaSeries.
      if (string.IsNullOrEmpty(attributeValue))
      {
        DBG.i("User attribute value was null or empty");
        return;
      }
      DBG.i(string.Format("SetUserAttribute - attributeId : {0}, attributeValue : {1}", attributeId, attributeValue));

      instance.ConsoleCommand(attributeValue);
    }

    #region connection
    internal void doConnect()
    {
      // AVR.Connect ends up here. Before Initialize the instance is null, so the call is logged
      // and dropped rather than throwing.
      if (instance == null)
      {
        DBG.e("Attempt to connect before Initialize called");
        return;
      }
      instance.Connect();
    }

    internal void doDisconnect()
    {
      // Same null guard as doConnect, reached from AVR.Disconnect.
      if (instance == null)
      {
        DBG.e("Attempt to disconnect before Initialize called");
        return;
      }
      instance.Disconnect();
    }

    internal void doReconnect()
    {
      // Same null guard as doConnect, reached from AVR.Reconnect.
      if (instance == null)
      {
        DBG.e("Attempt to reconnect before Initialize called");
        return;
      }
      instance.Reconnect();
    }
    #endregion
  }
}
