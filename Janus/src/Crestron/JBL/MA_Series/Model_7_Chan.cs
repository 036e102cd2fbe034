/*
 * Supplies fixed capability tables for one device model. The tables map input names to the command
 * strings that select them, list the numeric mode values allowed for surround decoding, room EQ
 * and audio modes, and give the priority at which each status command is polled. It overrides
 * every member of Model_Base, so code holding a Model_Base gets these tables instead of the empty
 * defaults. Each collection getter builds a new instance on every read, so callers may change what
 * they receive without affecting later reads.
 */
using Janus.Poller;
using System.Collections.Generic;

namespace Janus.Crestron.JBL.MA_Series
{
    internal class Model_7_Chan : Model_Base
    {
        /// <summary>
        /// Overrides the base getter, so a read here returns true without the base's debug message.
        /// </summary>
        public override bool CompressionDolbyDtsFeature { get { return true; } }
        public override Dictionary<string, string> InputCommands
        {
            get
            {
                // Dictionary.Add throws on a repeated key, so a duplicate input name would raise
                // an exception on every read of this property.
                Dictionary<string, string> inputs = new Dictionary<string, string>();
                inputs.Add("ARC", "\x01");
                inputs.Add("HDMI1", "\x02");
                inputs.Add("HDMI2", "\x03");
                inputs.Add("HDMI3", "\x04");
                inputs.Add("HDMI4", "\x05");
                inputs.Add("COAX", "\x08");
                inputs.Add("OPTICAL", "\x09");
                inputs.Add("ANALOG1", "\x0A");
                inputs.Add("ANALOG2", "\x0B");
                inputs.Add("PHONO", "\x0C");
                inputs.Add("BLUETOOTH", "\x0D");
                inputs.Add("NETWORK", "\x0E");
                return inputs;
            }
        }
        public override List<int> SurroundDecodingModes
        {
            get
            {
                return new List<int> { 1, 2, 3, 4, 5, 6 };
            }
        }
        public override List<int> RoomEqModes
        {
            get
            {
                return new List<int> { 0, 1, 2 };
            }
        }
        public override List<int> DolbyAudioModes
        {
            get
            {
                return new List<int> { 0, 1, 2, 3 };
            }
        }
        public override Dictionary<MaSeries.Commands, int> PollCommands
        {
            get
            {
                // Only the commands listed here appear in the table, and each one is paired with
                // either the high or the low priority constant from Poller.Poller.
                Dictionary<MaSeries.Commands, int> commands = new Dictionary<MaSeries.Commands, int>();
                commands.Add(MaSeries.Commands.CM_PowerStatus, Poller.Poller.PRIORITY_HIGH);
                commands.Add(MaSeries.Commands.CM_GetInputName, Poller.Poller.PRIORITY_LOW); // Get Input Name
                commands.Add(MaSeries.Commands.CM_GetInputNumber, Poller.Poller.PRIORITY_LOW); // Get Input Number
                commands.Add(MaSeries.Commands.CM_GetMute, Poller.Poller.PRIORITY_HIGH);
                commands.Add(MaSeries.Commands.CM_GetMasterVolume, Poller.Poller.PRIORITY_HIGH);
                commands.Add(MaSeries.Commands.CM_GetMasterVolumeMin, Poller.Poller.PRIORITY_HIGH);
                commands.Add(MaSeries.Commands.CM_GetMasterVolumeMax, Poller.Poller.PRIORITY_LOW);
                commands.Add(MaSeries.Commands.SPEAKER_IS_SUB_LEVEL, Poller.Poller.PRIORITY_LOW);
                commands.Add(MaSeries.Commands.SPEAKER_IS_SPKR_CONFIG, Poller.Poller.PRIORITY_LOW);
                commands.Add(MaSeries.Commands.SPEAKER_IS_ROOM_EQ, Poller.Poller.PRIORITY_LOW);
                commands.Add(MaSeries.Commands.DOLBY_MAIN, Poller.Poller.PRIORITY_HIGH);
                commands.Add(MaSeries.Commands.DOLBY_SWITCH, Poller.Poller.PRIORITY_HIGH);
                commands.Add(MaSeries.Commands.DOLBY_CENTER, Poller.Poller.PRIORITY_LOW);
                commands.Add(MaSeries.Commands.DOLBY_SURROUND, Poller.Poller.PRIORITY_LOW);
                commands.Add(MaSeries.Commands.DOLBY_REAR, Poller.Poller.PRIORITY_LOW);
                commands.Add(MaSeries.Commands.CM_GetChannelsVolume, Poller.Poller.PRIORITY_HIGH);
                return commands;
            }
        }
    }
}
