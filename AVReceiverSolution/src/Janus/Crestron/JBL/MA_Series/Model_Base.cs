/*
 * Describes what each device model supports. Model_Base returns empty tables and reports the
 * compression feature as absent, and Model_7_Chan fills them in. The two further models inherit
 * the 7-channel tables unchanged. Every getter builds a new collection on each call, so callers
 * can change what they get without affecting later reads. The tables hold input names with their
 * command strings, the allowed mode numbers, and the poll commands with their Poller priorities.
 */
using System.Collections.Generic;
using Janus.Crestron.JBL.MA_Series;
using Janus.Debug;

namespace Janus.Crestron.JBL.MA_Series
{
  internal abstract class Model_Base
  {
    /// <summary>
    /// Uses the shared logger from Janus.Debug.Debug.DBG rather than one per model.
    /// </summary>
    protected readonly Janus.Debug.Debug DBG = Janus.Debug.Debug.DBG;

    public virtual bool CompressionDolbyDtsFeature
    {
      // The base version logs that the feature is absent and returns false; Model_7_Chan returns
      // true without logging.
      get { DBG.d("CompressionDolbyDtsFeature Not Supported"); return false; }
    }

    public virtual Dictionary<string, string> InputCommands
    {
      // Empty by default, so a model without overrides has no input names, modes or poll commands.
      get { return new Dictionary<string, string>(); }
    }

    public virtual List<int> SurroundDecodingModes
    {
      get { return new List<int>(); }
    }

    public virtual List<int> RoomEqModes
    {
      get { return new List<int>(); }
    }

    public virtual List<int> DolbyAudioModes
    {
      get { return new List<int>(); }
    }

    public virtual Dictionary<MaSeries.Commands, int> PollCommands
    {
      get { return new Dictionary<MaSeries.Commands, int>(); }
    }
  }

  internal class Model_7_Chan : Model_Base
  {
    public override bool CompressionDolbyDtsFeature
    {
      get { return true; }
    }

    public override Dictionary<string, string> InputCommands
    {
      get
      {
        // Keys are input names such as HDMI1 or COAX, the kind AVRProtocol's lookup tables pass to
        // SetInput. Values are one-character command strings, kept exactly as given.
        return new Dictionary<string, string>()
                 {
                   { "ARC", "\u0001" },
                   { "HDMI1", "\u0002" },
                   { "HDMI2", "\u0003" },
                   { "HDMI3", "\u0004" },
                   { "HDMI4", "\u0005" },
                   { "COAX", "\u0008" },
                   { "OPTICAL", "\t" },
                   { "ANALOG1", "\n" },
                   { "ANALOG2", "\u000B" },
                   { "PHONO", "\u000C" },
                   { "BLUETOOTH", "\r" },
                   { "NETWORK", "\u000E" }
                 };
      }
    }

    public override List<int> SurroundDecodingModes
    {
      get
      {
        // Allowed surround decoding mode numbers are 1 through 6; 0 is not included.
        return new List<int>()
                 {
                   1,
                   2,
                   3,
                   4,
                   5,
                   6
                 };
      }
    }

    public override List<int> RoomEqModes
    {
      get
      {
        // Room EQ mode numbers run from 0 to 2.
        return new List<int>() 
                 {
                   0,
                   1,
                   2,
                 };
      }
    }

    public override List<int> DolbyAudioModes
    {
      get
      {
        // Dolby audio mode numbers run from 0 to 3.
        return new List<int>() 
                 {
                   0,
                   1,
                   2,
                   3
                 };
      }
    }
    public override Dictionary<MaSeries.Commands, int> PollCommands
    {
      get
      {
        // Pairs each of the 16 request commands with a Poller priority. Status, volume, room EQ
        // on, room EQ, standby, mute and treble level use PRIORITY_HIGH; the other nine use
        // PRIORITY_LOW.
        return new Dictionary<MaSeries.Commands, int>()
                 {
                   { MaSeries.Commands.REQUEST_STATUS , Janus.Poller.Poller.PRIORITY_HIGH },
                   { MaSeries.Commands.REQUEST_INPUT_NAME , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_DECODE_NAME , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_VOLUME , Janus.Poller.Poller.PRIORITY_HIGH },
                   { MaSeries.Commands.REQUEST_ROOMEQ_ON , Janus.Poller.Poller.PRIORITY_HIGH },
                   { MaSeries.Commands.REQUEST_ROOM_EQ , Janus.Poller.Poller.PRIORITY_HIGH },
                   { MaSeries.Commands.REQUEST_DOLBY_DTS , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_GAIN , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_DELAY , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_LOUDNESS , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_STANDBY_STATUS , Janus.Poller.Poller.PRIORITY_HIGH },
                   { MaSeries.Commands.REQUEST_MUTE_STATUS , Janus.Poller.Poller.PRIORITY_HIGH },
                   { MaSeries.Commands.REQUEST_SERIAL_NAME , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_MODEL_NAME , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_MODEL_7_9 , Janus.Poller.Poller.PRIORITY_LOW },
                   { MaSeries.Commands.REQUEST_TREBLE_LEVEL , Janus.Poller.Poller.PRIORITY_HIGH }
                 };
      }
    }
  }

  /// <summary>
  /// Main class to handle functionality for the Class3.0 MA-9000 8K model
  /// </summary>
  internal class Model_9_Chan : Model_7_Chan
  {

  }

  /// <summary>
  /// Main class to handle functionality for the Class3.0 MA-9100HP model
  /// </summary>
  internal class Model_MA9100HP : Model_9_Chan
  {

  }
}
