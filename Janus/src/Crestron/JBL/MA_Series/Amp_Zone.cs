/*
 * Keeps one amplifier zone's state and three LevelHandlers: volume runs from 0 to 99, while treble
 * and bass run from 0 to 24 with 12 as flat. Each handler turns a level change into a device
 * command through the shared MaSeries object and into feedback through its string and analog
 * callbacks, which are skipped when unset. Tone levels are sent as a signed offset from 12,
 * encoded into a byte range. Dispose releases all three handlers.
 */
#region S#
using System;
using System.Runtime.InteropServices;

using Janus.Debug;
using Janus.Utils;


using Janus.Comms;
using Janus.Components;

using System.Threading;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;



#endregion

namespace Janus.Crestron.JBL.MA_Series {
    [ComVisible(true)]
    public class Amp_Zone {
        /// <summary>
        /// Shared with the owning MaSeries; every command and feedback value goes through it.
        /// </summary>
        private MaSeries _comms;
        
        #region Public Properties
        /// <summary>
        /// Flagged when the Zone's power is on
        /// </summary>
        public bool PowerIsOn{ get; set; }
        /// <summary>
        /// Flagged when the Zone's mute is engaged
        /// </summary>
        public bool MuteIsOn{ get; set; }
        /// <summary>
        /// The zone's bass level
        /// </summary>
        public int BassLevel{ get; set; }
        /// <summary>
        /// Zone's volume level
        /// </summary>
        public ushort Volume {
            get {
                // No value is stored here; reads and writes go straight to the volume handler.
                return Convert.ToUInt16(VolumeLevelHandler.AnalogLevel);
            }
            set {
                VolumeLevelHandler.SetAnalogLevel = value;
            }
        }
        public Janus.Components.LevelHandler VolumeLevelHandler = new Janus.Components.LevelHandler(0.0F, 99.0F);
        /// <summary>
        /// 0 to 24, with 12 as the flat point used in the mappings below.
        /// </summary>
        public Janus.Components.LevelHandler TrebleLevelHandler = new Janus.Components.LevelHandler(0, 24);
        public Janus.Components.LevelHandler BassLevelHandler = new Janus.Components.LevelHandler(0, 24);
        /// <summary>
        /// The Zone's current selected source number (if set up in Simpl+)
        /// </summary>
        public int CurrentSource{ get; set; }
        /// <summary>
        /// Zone's treble level
        /// </summary>
        public int TrebleLevel{ get; set; }
        #endregion

        public Amp_Zone(MaSeries comms) {
            _comms = comms;
            
            #region Volume Level Handler
            
            // SETUP THE LEVEL HANDLER
            // The 'levelchange' functions  are where changes to the level are handled
            VolumeLevelHandler.Step = 1;
            VolumeLevelHandler.RampRate = 200;
            VolumeLevelHandler.LevelUpdateThrottleTime = 2000;
            // Output changes become a _setVolume command with the level converted to ushort.
            VolumeLevelHandler.onOutputLevelChange = delegate(float level) {
                _comms._setVolume(Convert.ToUInt16(level));
            };
            VolumeLevelHandler.onFeedbackLevelChange = delegate(float level) {
                if(_comms.StrOutCallbackFn != null) {
                    // String join 4 gets the handler's percent text, for example "50%".
                    _comms.StrOutCallbackFn(4, VolumeLevelHandler.PercentLevel + "%");
                }
                if(_comms.AnalogOutCallbackFn != null) {
                    _comms.AnalogOutCallbackFn(MaSeries.AnalogJoin.VOLUME, (ushort)VolumeLevelHandler.AnalogLevel);
                }
            };
            
            #endregion
            
            #region Treble Level Handler
            
            TrebleLevelHandler.onOutputLevelChange = delegate(float level) {
				// Convert.ToUInt16 on a float rounds to the nearest whole number before mapping.
				ushort value = Convert.ToUInt16(level);
				int centre = 12;
				// Levels at or above 12 send the plain offset, so 15 sends 3. Levels below 12 send
				// 256 minus the distance, so 9 sends 253, the low byte of -3 in two's complement.
				if (value - centre >= 0) {
					_comms._setTreble((ushort)(value - centre));
				} else {
					_comms._setTreble((ushort)(256 - (centre - value)));
				}
            };
            TrebleLevelHandler.onFeedbackLevelChange = delegate(float level) {
                if(_comms.StrOutCallbackFn != null) {
                    // String join 6 shows the offset from flat, so level 9 reads "-3".
                    _comms.StrOutCallbackFn(6, (level - 12f).ToString());
                }
                if(_comms.AnalogOutCallbackFn != null) {
                    // The analog join gets the raw 0 to 24 level, not the offset.
                    _comms.AnalogOutCallbackFn(MaSeries.AnalogJoin.SET_TREBLE_LEVEL, (ushort)level);
                }
            };
            
            #endregion
            
            #region Bass Level Handler
            
            BassLevelHandler.onOutputLevelChange = delegate(float level){
				// Same centred mapping as treble: 12 sends 0, 24 sends 12, and 0 sends 244.
				ushort value = Convert.ToUInt16(level);
				int centre = 12;
				if (value - centre >= 0) {
					_comms._setBass((ushort)(value - centre));
				} else {
					_comms._setBass((ushort)(256 - (centre - value)));
				}
            };
            BassLevelHandler.onFeedbackLevelChange = delegate(float level){
                if(_comms.StrOutCallbackFn != null) {
                    // String join 5 shows the bass offset from 12.
                    _comms.StrOutCallbackFn(5, (level - 12f).ToString());
                }
                if(_comms.AnalogOutCallbackFn != null) {
                    _comms.AnalogOutCallbackFn(MaSeries.AnalogJoin.SET_BASS_LEVEL, (ushort)level);
                }
            };
            
            #endregion
        }
        
        /// <summary>
        /// Disposes the volume, treble and bass handlers.
        /// </summary>
        public void Dispose(){
            // Each handler is disposed in turn.
            VolumeLevelHandler.Dispose();
            TrebleLevelHandler.Dispose();
            BassLevelHandler.Dispose();
        }
    }
}
