/*
 * Turns the caller's calls into short frames queued on a JBL_MA_MsgHandler, and turns the
 * amplifier's answers back into digital, analog and string join callbacks. SetModel picks the
 * model's tables and builds the poll cycle that Poll walks one request at a time. Until a model is
 * set, Poll sends nothing, input answers go unnamed, and input and surround selection fail.
 * Volume, bass and treble live in the zone's level handlers and the party volume in its own;
 * answers update them through UpdateLevelToActualValue. Mute and party mode keep the last reported
 * state, so their toggles can send its opposite.
 */
using Crestron.SimplSharp;
using Janus.Comms;
using Janus.Components;
using Janus.MessageHandler;
using System;
using System.Collections.Generic;

namespace Janus.Crestron.JBL.MA_Series
{
    /// <summary>
    /// The amplifier as both drivers see it. Calls become frames '#', command, length, data, '\r' sent
    /// through a JBL_MA_MsgHandler; answers '#', command, answer, length, data, '\r' come back through
    /// OnCompleteMessageReceived and leave as join callbacks. Data 0xF0 asks for the current value.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class MaSeries : IDisposable
    {
        /// <summary>
        /// Shared by every instance, since it is static and named after the type.
        /// </summary>
        private static readonly Debug.Debug DBG = new Debug.Debug(typeof(MaSeries).FullName);

        #region Joins and delegates
        /// <summary>
        /// Signatures for the join callbacks: the join number, then 1 or 0 for digital, a 16-bit
        /// level for analog, or text for strings.
        /// </summary>
        public delegate void Digital_TwoIntParamDelegate(ushort join, ushort value);
        public delegate void Analog_TwoIntParamDelegate(ushort join, ushort value);
        public delegate void StringParamDelegate(ushort join, SimplSharpString value);

        /// <summary>
        /// Digital joins, value 1 or 0. The on/off pairs report 1 on the join that holds.
        /// </summary>
        public class DigitalJoin
        {
            public const ushort UNIT_IS_ON = 1;
            public const ushort UNIT_IS_OFF = 2;
            public const ushort MUTE_IS_ON = 3;
            public const ushort MUTE_IS_OFF = 4;
            public const ushort PARTY_MODE = 5;
            /// <summary>
            /// Follows the message handler's connection state: 1 while connected, 0 otherwise.
            /// </summary>
            public const ushort CONNECTED = 10;
        }

        /// <summary>
        /// Analog joins. Amp_Zone reports volume (0-65535), bass and treble (0-24) on 1, 2 and 3.
        /// </summary>
        public class AnalogJoin
        {
            public const ushort VOLUME = 1;
            public const ushort SET_BASS_LEVEL = 2;
            public const ushort SET_TREBLE_LEVEL = 3;
            /// <summary>
            /// Carries the party volume's analog level, set from _partyVolume's feedback delegate
            /// in the constructor.
            /// </summary>
            public const ushort VOLUME_ZONE_2 = 4;
        }

        /// <summary>
        /// String joins. Amp_Zone reports volume percent, bass and treble on 4, 5 and 6.
        /// </summary>
        public class SerialJoin
        {
            /// <summary>
            /// Carries the model's name for the reported input, found by _inputName.
            /// </summary>
            public const ushort INPUT = 7;
            /// <summary>
            /// Carries a name from SURROUND_MODE_NAMES, or "Mode n" for a number it lacks.
            /// </summary>
            public const ushort SURROUND_MODE = 9;
        }

        /// <summary>
        /// Set by the host; while one is null, outputs of that kind are dropped. Each is read once
        /// into a local before the call, so a change from another thread can't null it between the
        /// test and the call.
        /// </summary>
        public Digital_TwoIntParamDelegate DigitalOutCallbackFn;
        public Analog_TwoIntParamDelegate AnalogOutCallbackFn;
        public StringParamDelegate StrOutCallbackFn;
        #endregion

        #region Commands
        /// <summary>
        /// Chooses the model class in SetModel; Model_MA510 and any value not listed there fall to
        /// the seven-channel tables.
        /// </summary>
        public enum ModelID
        {
            Model_MA510,
            Model_MA710,
            Model_MA7100HP,
            Model_MA9100HP
        }

        /// <summary>
        /// Requests the model tables poll: REQUEST_* in the receiver driver's table, CM_*, SPEAKER_*
        /// and DOLBY_* in the library's. Names for the same thing share a command in COMMAND_TABLE.
        /// </summary>
        public enum Commands
        {
            REQUEST_STATUS,
            REQUEST_STANDBY_STATUS,
            REQUEST_INPUT_NAME,
            REQUEST_DECODE_NAME,
            REQUEST_VOLUME,
            REQUEST_MUTE_STATUS,
            REQUEST_TREBLE_LEVEL,
            REQUEST_ROOMEQ_ON,
            REQUEST_ROOM_EQ,
            REQUEST_DOLBY_DTS,
            REQUEST_GAIN,
            REQUEST_DELAY,
            REQUEST_LOUDNESS,
            REQUEST_SERIAL_NAME,
            REQUEST_MODEL_NAME,
            REQUEST_MODEL_7_9,
            CM_PowerStatus,
            CM_GetInputName,
            CM_GetInputNumber,
            CM_GetMute,
            CM_GetMasterVolume,
            CM_GetMasterVolumeMin,
            CM_GetMasterVolumeMax,
            CM_GetChannelsVolume,
            SPEAKER_IS_SUB_LEVEL,
            SPEAKER_IS_SPKR_CONFIG,
            SPEAKER_IS_ROOM_EQ,
            DOLBY_MAIN,
            DOLBY_SWITCH,
            DOLBY_CENTER,
            DOLBY_SURROUND,
            DOLBY_REAR
        }

        // Command bytes. Sets send the value on the same command a request asks with REQUEST_DATA.
        private const byte CMD_POWER = (byte)'O';
        private const byte CMD_INPUT = (byte)'I';
        private const byte CMD_SURROUND_MODE = (byte)'S';
        private const byte CMD_VOLUME = (byte)'V';
        private const byte CMD_VOLUME_MIN = (byte)'N';
        private const byte CMD_VOLUME_MAX = (byte)'X';
        private const byte CMD_CHANNELS_VOLUME = (byte)'H';
        private const byte CMD_MUTE = (byte)'M';
        private const byte CMD_BASS = (byte)'B';
        private const byte CMD_TREBLE = (byte)'T';
        private const byte CMD_PARTY_MODE = (byte)'Y';
        private const byte CMD_PARTY_VOLUME = (byte)'Z';
        private const byte CMD_ROOM_EQ_ON = (byte)'Q';
        private const byte CMD_ROOM_EQ = (byte)'E';
        private const byte CMD_DOLBY_MODE = (byte)'D';
        private const byte CMD_CENTER_LEVEL = (byte)'C';
        private const byte CMD_SURROUND_LEVEL = (byte)'U';
        private const byte CMD_REAR_LEVEL = (byte)'R';
        private const byte CMD_SUB_LEVEL = (byte)'L';
        private const byte CMD_SPEAKER_CONFIG = (byte)'K';
        private const byte CMD_GAIN = (byte)'G';
        private const byte CMD_DELAY = (byte)'J';
        private const byte CMD_LOUDNESS = (byte)'F';
        private const byte CMD_SERIAL_NAME = (byte)'A';
        private const byte CMD_MODEL_NAME = (byte)'W';
        private const byte CMD_MODEL_7_9 = (byte)'7';
        private const byte REQUEST_DATA = 0xF0;

        /// <summary>
        /// Every Commands member has an entry, so the lookup in Poll cannot miss; several members
        /// share one command byte. No member maps to bass, party mode or party volume, so polling
        /// never requests those.
        /// </summary>
        private static readonly Dictionary<Commands, byte> COMMAND_TABLE = new Dictionary<Commands, byte>
        {
            { Commands.REQUEST_STATUS, CMD_POWER },
            { Commands.REQUEST_STANDBY_STATUS, CMD_POWER },
            { Commands.CM_PowerStatus, CMD_POWER },
            { Commands.REQUEST_INPUT_NAME, CMD_INPUT },
            { Commands.CM_GetInputName, CMD_INPUT },
            { Commands.CM_GetInputNumber, CMD_INPUT },
            { Commands.REQUEST_DECODE_NAME, CMD_SURROUND_MODE },
            { Commands.DOLBY_MAIN, CMD_SURROUND_MODE },
            { Commands.REQUEST_VOLUME, CMD_VOLUME },
            { Commands.CM_GetMasterVolume, CMD_VOLUME },
            { Commands.CM_GetMasterVolumeMin, CMD_VOLUME_MIN },
            { Commands.CM_GetMasterVolumeMax, CMD_VOLUME_MAX },
            { Commands.CM_GetChannelsVolume, CMD_CHANNELS_VOLUME },
            { Commands.REQUEST_MUTE_STATUS, CMD_MUTE },
            { Commands.CM_GetMute, CMD_MUTE },
            { Commands.REQUEST_TREBLE_LEVEL, CMD_TREBLE },
            { Commands.REQUEST_ROOMEQ_ON, CMD_ROOM_EQ_ON },
            { Commands.REQUEST_ROOM_EQ, CMD_ROOM_EQ },
            { Commands.SPEAKER_IS_ROOM_EQ, CMD_ROOM_EQ },
            { Commands.REQUEST_DOLBY_DTS, CMD_DOLBY_MODE },
            { Commands.DOLBY_SWITCH, CMD_DOLBY_MODE },
            { Commands.DOLBY_CENTER, CMD_CENTER_LEVEL },
            { Commands.DOLBY_SURROUND, CMD_SURROUND_LEVEL },
            { Commands.DOLBY_REAR, CMD_REAR_LEVEL },
            { Commands.SPEAKER_IS_SUB_LEVEL, CMD_SUB_LEVEL },
            { Commands.SPEAKER_IS_SPKR_CONFIG, CMD_SPEAKER_CONFIG },
            { Commands.REQUEST_GAIN, CMD_GAIN },
            { Commands.REQUEST_DELAY, CMD_DELAY },
            { Commands.REQUEST_LOUDNESS, CMD_LOUDNESS },
            { Commands.REQUEST_SERIAL_NAME, CMD_SERIAL_NAME },
            { Commands.REQUEST_MODEL_NAME, CMD_MODEL_NAME },
            { Commands.REQUEST_MODEL_7_9, CMD_MODEL_7_9 }
        };

        /// <summary>
        /// Names shown for the models' surround decoding modes.
        /// </summary>
        private static readonly Dictionary<int, string> SURROUND_MODE_NAMES = new Dictionary<int, string>
        {
            { 1, "Direct" },
            { 2, "Stereo" },
            { 3, "Surround Upmix" },
            { 4, "Height Virtualiser" },
            { 5, "Multichannel Stereo" },
            { 6, "Mono" }
        };

        /// <summary>
        /// Attached to each MessageItem that _send queues, requests and sets alike.
        /// </summary>
        private const int MESSAGE_TIMEOUT = 1000;
        #endregion

        #region Members
        /// <summary>
        /// Created once in the constructor and kept for the object's life; CreateConnection only
        /// hands it comms.
        /// </summary>
        private JBL_MA_MsgHandler _handler;
        /// <summary>
        /// Holds the main zone's volume, bass and treble level handlers.
        /// </summary>
        private Amp_Zone _zone;
        private LevelHandler _partyVolume;
        /// <summary>
        /// Null until SetModel. Readers copy it into a local first, so one call sees the same model
        /// throughout.
        /// </summary>
        private Model_Base _model;

        /// <summary>
        /// Guards _pollCycle and _pollIndex together, so Poll never uses an index left over from a
        /// longer cycle that has just been replaced.
        /// </summary>
        private readonly object _pollLock = new object();
        /// <summary>
        /// Starts empty, so Poll before SetModel logs and returns without sending.
        /// </summary>
        private List<Commands> _pollCycle = new List<Commands>();
        /// <summary>
        /// Next position in _pollCycle; stays below its Count whenever Count is above zero.
        /// </summary>
        private int _pollIndex;

        /// <summary>
        /// Last states the amplifier reported, false until the first answer; the toggles send the
        /// opposite, so a toggle before any answer turns the feature on.
        /// </summary>
        private bool _muteIsOn;
        private bool _partyModeIsOn;
        #endregion

        #region ctor/link/dispose
        public MaSeries()
        {
            _zone = new Amp_Zone(this);

            // The party (zone 2) volume runs 0 to 99 like the main zone and is reported 0 to 65535.
            _partyVolume = new LevelHandler(0, 99);
            // Convert.ToByte rounds the float to the nearest whole number, with ties going to
            // even, so 42.5 is sent as 42.
            _partyVolume.onOutputLevelChange = delegate(float level)
            {
                _send(CMD_PARTY_VOLUME, Convert.ToByte(level), "SET_PARTY_VOLUME", BlockTagsType.NONE);
            };
            _partyVolume.onFeedbackLevelChange = delegate(float level)
            {
                // Reports the handler's AnalogLevel rather than the level passed in.
                _analogOut(AnalogJoin.VOLUME_ZONE_2, (ushort)_partyVolume.AnalogLevel);
            };

            _handler = new JBL_MA_MsgHandler(this);
            // Hooked here so the CONNECTED join follows the handler from the start.
            _handler.ConnectionStatusChanged += _onConnectionStatusChanged;
        }

        /// <summary>
        /// Puts TCP comms to host:port under the message handler and starts connecting.
        /// </summary>
        public void CreateTCPConnection(string host, int port)
        {
            DBG.i("CreateTCPConnection " + host + ":" + port);
            // If host is empty or port is not above zero, Initialise keeps no address and
            // TCP.Connect then returns without trying, so no link comes up and no error reaches
            // the caller.
            TCP tcp = new TCP();
            tcp.Initialise(host, port);
            CreateConnection(tcp);
        }

        /// <summary>
        /// Accepts any CommsInterface and connects straight away; later Connect, Disconnect and
        /// Reconnect go to the same handler.
        /// </summary>
        internal void CreateConnection(CommsInterface comms)
        {
            _handler.Initialize(comms);
            _handler.Connect();
        }

        public void Connect()
        {
            _handler.Connect();
        }

        public void Disconnect()
        {
            _handler.Disconnect();
        }

        public void Reconnect()
        {
            _handler.Reconnect();
        }

        public void Dispose()
        {
            DBG.d("Dispose()");
            // The status handler is removed first, so a status change raised while the message
            // handler shuts down does not reach _onConnectionStatusChanged or the CONNECTED join.
            _handler.ConnectionStatusChanged -= _onConnectionStatusChanged;
            _handler.Dispose();
            _zone.Dispose();
            _partyVolume.Dispose();
        }

        private void _onConnectionStatusChanged(bool connected)
        {
            DBG.i("Connected : " + connected);
            _digitalOut(DigitalJoin.CONNECTED, (ushort)(connected ? 1 : 0));
        }
        #endregion

        #region Model and polling
        /// <summary>
        /// Picks the model's tables. The MA510 has no class of its own and takes the seven-channel one.
        /// </summary>
        public void SetModel(ModelID model)
        {
            DBG.i("SetModel " + model);
            Model_Base picked;
            switch (model)
            {
                case ModelID.Model_MA710:
                    picked = new Model_MA710();
                    break;
                case ModelID.Model_MA7100HP:
                    picked = new Model_MA7100HP();
                    break;
                case ModelID.Model_MA9100HP:
                    picked = new Model_MA9100HP();
                    break;
                default:
                    picked = new Model_7_Chan();
                    break;
            }
            // Model, cycle and index change together under the lock, and the index restarts at 0
            // so the new cycle begins with its first request.
            lock (_pollLock)
            {
                _model = picked;
                // Poller.Cycle turns the model's PollCommands into the repeating list that Poll
                // steps through.
                _pollCycle = Poller.Poller.Cycle(picked.PollCommands);
                _pollIndex = 0;
            }
        }

        /// <summary>
        /// Sends the next request of the model's poll cycle, where high priority comes round more often.
        /// </summary>
        public void Poll()
        {
            Commands command;
            lock (_pollLock)
            {
                if (_pollCycle.Count == 0)
                {
                    DBG.d("Poll - no model yet");
                    return;
                }
                command = _pollCycle[_pollIndex];
                // Round robin: with a cycle of three, index 2 sends the third request and wraps to
                // 0 for the next call.
                _pollIndex = (_pollIndex + 1) % _pollCycle.Count;
            }
            DBG.v("Poll " + command);
            // Every poll is a request tagged with the enum name, such as "CM_GetMute", and queued
            // with BlockTagsType.SINGLE, while the sets use NONE.
            _send(COMMAND_TABLE[command], REQUEST_DATA, command.ToString(), BlockTagsType.SINGLE);
        }

        public void SendHeartbeat()
        {
            // Asks for the power state, so each answer also refreshes UNIT_IS_ON and UNIT_IS_OFF.
            _send(CMD_POWER, REQUEST_DATA, "HEARTBEAT", BlockTagsType.SINGLE);
        }
        #endregion

        #region Answers
        /// <summary>
        /// One answer from the amplifier: its command, its data and the tag of the message it answers
        /// ("" when unsolicited).
        /// </summary>
        public void OnCompleteMessageReceived(byte command, string data, string tag)
        {
            DBG.d("Answer " + (char)command + " " + DBG.SafeString(data) + " for " + tag);
            // Only the first data character is used, as a byte value; empty data reads as 0, which
            // reports power off, mute off and party mode off.
            int value = data.Length > 0 ? data[0] : 0;
            switch (command)
            {
                case CMD_POWER:
                    // The pair always carries opposite values: a value of 1 gives UNIT_IS_ON 1 and
                    // UNIT_IS_OFF 0.
                    _digitalOut(DigitalJoin.UNIT_IS_ON, (ushort)(value != 0 ? 1 : 0));
                    _digitalOut(DigitalJoin.UNIT_IS_OFF, (ushort)(value != 0 ? 0 : 1));
                    break;
                case CMD_MUTE:
                    // Kept for SetMuteToggle before the joins are set.
                    _muteIsOn = value != 0;
                    _digitalOut(DigitalJoin.MUTE_IS_ON, (ushort)(_muteIsOn ? 1 : 0));
                    _digitalOut(DigitalJoin.MUTE_IS_OFF, (ushort)(_muteIsOn ? 0 : 1));
                    break;
                case CMD_VOLUME:
                    _zone.VolumeLevelHandler.UpdateLevelToActualValue(value);
                    break;
                case CMD_BASS:
                    // Bass and treble arrive as signed bytes, so they pass through _signedToLevel
                    // first; volume goes in unchanged.
                    _zone.BassLevelHandler.UpdateLevelToActualValue(_signedToLevel(value));
                    break;
                case CMD_TREBLE:
                    _zone.TrebleLevelHandler.UpdateLevelToActualValue(_signedToLevel(value));
                    break;
                case CMD_INPUT:
                    // Null when no model is set or no input's code matches, and then only a
                    // warning is logged.
                    string input = _inputName(value);
                    if (input != null)
                    {
                        _stringOut(SerialJoin.INPUT, input);
                    }
                    else
                    {
                        DBG.w("Unknown input code " + value);
                    }
                    break;
                case CMD_SURROUND_MODE:
                    // Numbers missing from the table still give a name, "Mode n", rather than
                    // being dropped.
                    _stringOut(SerialJoin.SURROUND_MODE, _surroundModeName(value));
                    break;
                case CMD_PARTY_MODE:
                    _partyModeIsOn = value != 0;
                    _digitalOut(DigitalJoin.PARTY_MODE, (ushort)(_partyModeIsOn ? 1 : 0));
                    break;
                case CMD_PARTY_VOLUME:
                    // Updates the party handler; its feedback delegate from the constructor is
                    // what sets VOLUME_ZONE_2.
                    _partyVolume.UpdateLevelToActualValue(value);
                    break;
                // Answers for commands with no case here, such as gain or delay, change no join.
                default:
                    DBG.v("No state kept for " + (char)command);
                    break;
            }
        }

        /// <summary>
        /// Bass and treble travel as a signed byte, -12 to 12; the zone's handlers run 0 to 24.
        /// </summary>
        private static int _signedToLevel(int value)
        {
            // Bytes 128 to 255 stand for negatives: 244 becomes -12 and then 0, 0 becomes 12, and
            // 12 becomes 24.
            return (value < 128 ? value : value - 256) + 12;
        }

        private string _inputName(int code)
        {
            Model_Base model = _model;
            if (model == null)
            {
                return null;
            }
            // The first input whose code string starts with this character wins, in the
            // dictionary's enumeration order; this reverses SetInput's lookup.
            foreach (KeyValuePair<string, string> input in model.InputCommands)
            {
                if (input.Value[0] == code)
                {
                    return input.Key;
                }
            }
            return null;
        }

        private static string _surroundModeName(int mode)
        {
            string name;
            // For example, 3 gives "Surround Upmix" and 7 gives "Mode 7".
            return SURROUND_MODE_NAMES.TryGetValue(mode, out name) ? name : "Mode " + mode;
        }
        #endregion

        #region Power, mute and input
        public void SetPower(string state)
        {
            DBG.d("SetPower " + state);
            // Matching is exact and case-sensitive: "on" is logged as unknown and nothing is sent.
            if (state == "ON" || state == "OFF")
            {
                _send(CMD_POWER, (byte)(state == "ON" ? 1 : 0), "SET_POWER", BlockTagsType.NONE);
            }
            else
            {
                DBG.w("SetPower - unknown state " + state);
            }
        }

        public void SetMuteOn()
        {
            _send(CMD_MUTE, 1, "SET_MUTE", BlockTagsType.NONE);
        }

        public void SetMuteOff()
        {
            _send(CMD_MUTE, 0, "SET_MUTE", BlockTagsType.NONE);
        }

        public void SetMuteToggle()
        {
            // Sends the opposite of the last reported state, not the last one sent, so two quick
            // toggles before an answer send the same value twice.
            _send(CMD_MUTE, (byte)(_muteIsOn ? 0 : 1), "SET_MUTE", BlockTagsType.NONE);
        }

        /// <summary>
        /// Selects an input by the model's name for it; a name without a code sends nothing and
        /// throws KeyNotFoundException.
        /// </summary>
        public void SetInput(string name)
        {
            DBG.d("SetInput " + name);
            Model_Base model = _model;
            Dictionary<string, string> inputs = model == null ? new Dictionary<string, string>() : model.InputCommands;
            string code = inputs[name];
            // The first character of the model's code string becomes the data byte.
            _send(CMD_INPUT, (byte)code[0], "SET_INPUT", BlockTagsType.NONE);
        }
        #endregion

        #region Main zone levels
        public void SetVolume(ushort volume)
        {
            // Goes through the zone rather than sending a frame here.
            _zone.Volume = volume;
        }

        public void VolumeRampUp()
        {
            _zone.VolumeLevelHandler.RampUp();
        }

        public void VolumeRampDown()
        {
            _zone.VolumeLevelHandler.RampDown();
        }

        public void VolumeRampStop()
        {
            _zone.VolumeLevelHandler.StopRamp();
        }

        public void SetBass(ushort level)
        {
            // Sets the handler's Level, unlike SetPartyVolume, which sets the analog level.
            _zone.BassLevelHandler.Level = level;
        }

        public void BassStepUp()
        {
            _zone.BassLevelHandler.StepUp();
        }

        public void BassStepDown()
        {
            _zone.BassLevelHandler.StepDown();
        }

        public void SetTreble(ushort level)
        {
            _zone.TrebleLevelHandler.Level = level;
        }

        public void TrebleStepUp()
        {
            _zone.TrebleLevelHandler.StepUp();
        }

        public void TrebleStepDown()
        {
            _zone.TrebleLevelHandler.StepDown();
        }

        /// <summary>
        /// These three send a level as one data byte; the cast keeps the low eight bits, so a level
        /// of 300 would go out as 44.
        /// </summary>
        internal void _setVolume(ushort level)
        {
            _send(CMD_VOLUME, (byte)level, "SET_VOLUME", BlockTagsType.NONE);
        }

        internal void _setBass(ushort value)
        {
            _send(CMD_BASS, (byte)value, "SET_BASS", BlockTagsType.NONE);
        }

        internal void _setTreble(ushort value)
        {
            _send(CMD_TREBLE, (byte)value, "SET_TREBLE", BlockTagsType.NONE);
        }
        #endregion

        #region Party mode
        public void SetPartyMode(ushort on)
        {
            // Any non-zero value counts as on and is sent as 1.
            _send(CMD_PARTY_MODE, (byte)(on != 0 ? 1 : 0), "SET_PARTY_MODE", BlockTagsType.NONE);
        }

        public void SetPartyModeOn()
        {
            SetPartyMode(1);
        }

        public void SetPartyModeOff()
        {
            SetPartyMode(0);
        }

        public void SetPartyModeToggle()
        {
            // Like the mute toggle, this uses the last reported party mode, not the last one sent.
            SetPartyMode((ushort)(_partyModeIsOn ? 0 : 1));
        }

        public void SetPartyVolume(ushort volume)
        {
            // Takes the analog scale, the same one the VOLUME_ZONE_2 join reports.
            _partyVolume.SetAnalogLevel = volume;
        }

        public void SetPartyVolumeStepUp()
        {
            _partyVolume.StepUp();
        }

        public void SetPartyVolumeStepDown()
        {
            _partyVolume.StepDown();
        }

        public void SetPartyVolumeRampUp()
        {
            _partyVolume.RampUp();
        }

        public void SetPartyVolumeRampDown()
        {
            _partyVolume.RampDown();
        }

        public void SetPartyVolumeRampStop()
        {
            _partyVolume.StopRamp();
        }
        #endregion

        #region Surround
        public List<string> GetAvailableSurroundSoundModes()
        {
            // Names come in the model's order; with no model the list is empty.
            List<string> names = new List<string>();
            Model_Base model = _model;
            if (model != null)
            {
                foreach (int mode in model.SurroundDecodingModes)
                {
                    names.Add(_surroundModeName(mode));
                }
            }
            return names;
        }

        public void SetSurroundDecodingMode(string name)
        {
            DBG.d("SetSurroundDecodingMode " + name);
            Model_Base model = _model;
            if (model != null)
            {
                foreach (int mode in model.SurroundDecodingModes)
                {
                    // Matched by display name, so "Mode 7" selects mode 7 if the model lists it,
                    // even though the table has no name for it.
                    if (_surroundModeName(mode) == name)
                    {
                        _send(CMD_SURROUND_MODE, (byte)mode, "SET_SURROUND_MODE", BlockTagsType.NONE);
                        return;
                    }
                }
            }
            // Reached with no model or no matching name; nothing is sent.
            DBG.w("SetSurroundDecodingMode - unknown mode " + name);
        }
        #endregion

        #region Console
        public void ConsoleCommand(string cmd)
        {
            string[] parts = cmd.Split(' ');
            // Lower-cased substring test on the first word, so "Debug on" and "mydebug" both pass
            // the whole split line on; anything else is ignored.
            if (parts[0].ToLower().Contains("debug"))
            {
                Debug.Debug.ConsoleCommand(parts);
            }
        }
        #endregion

        #region Sending and callbacks
        /// <summary>
        /// Queues '#', command, 1, data, '\r'. The frame is a string of byte-valued characters, which
        /// the handler sends in its byte encoding and matches answers against by command.
        /// </summary>
        private void _send(byte command, byte data, string tag, BlockTagsType blockType)
        {
            // For example, SetMuteOn gives the five characters '#', 'M', 1, 1, '\r'. The length is
            // always 1 because every call carries exactly one data byte.
            string frame = "#" + (char)command + (char)1 + (char)data + "\r";
            // Queued on the handler rather than written directly, with MESSAGE_TIMEOUT attached.
            _handler.SendMessage(new MessageItem(frame, tag, blockType, MESSAGE_TIMEOUT));
        }

        private void _digitalOut(ushort join, ushort value)
        {
            Digital_TwoIntParamDelegate callback = DigitalOutCallbackFn;
            if (callback != null)
            {
                callback(join, value);
            }
        }

        private void _analogOut(ushort join, ushort value)
        {
            Analog_TwoIntParamDelegate callback = AnalogOutCallbackFn;
            if (callback != null)
            {
                callback(join, value);
            }
        }

        private void _stringOut(ushort join, string value)
        {
            StringParamDelegate callback = StrOutCallbackFn;
            if (callback != null)
            {
                callback(join, value);
            }
        }
        #endregion
    }
}
