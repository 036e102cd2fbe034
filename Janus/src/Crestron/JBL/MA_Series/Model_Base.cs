/*
 * Defines the capability defaults for a device model: the feature flag is false and each table is
 * a new, empty collection, so a model that overrides nothing offers no inputs, modes or polled
 * commands.
 */
using Janus.Debug;
using Janus.Poller;
using System.Collections.Generic;

namespace Janus.Crestron.JBL.MA_Series
{
    internal abstract class Model_Base
    {
        protected readonly Janus.Debug.Debug DBG = Janus.Debug.Debug.DBG;
        /// <summary>
        /// Logs on every read.
        /// </summary>
        public virtual bool CompressionDolbyDtsFeature { get { DBG.d("CompressionDolbyDtsFeature Not Supported"); return false; } }
        public virtual Dictionary<string, string> InputCommands { get { return new Dictionary<string, string>(); } }
        public virtual List<int> SurroundDecodingModes { get { return new List<int>(); } }
        public virtual List<int> RoomEqModes { get { return new List<int>(); } }
        public virtual List<int> DolbyAudioModes { get { return new List<int>(); } }
        public virtual Dictionary<MaSeries.Commands, int> PollCommands { get { return new Dictionary<MaSeries.Commands, int>(); } }
    }
}
