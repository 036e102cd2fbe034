/*
 * Keeps a level clamped to MinLevel..MaxLevel and sends each change out through
 * onOutputLevelChange, with views scaled to 0-100 and 0-65535. When FeedbackExpected is true,
 * setting Level stores a provisional value and starts levelUpdateTimer. Until that timer fires,
 * reads return the provisional value and device reports passed to UpdateLevelToActualValue are
 * held back. The timer callback then commits the latest held report and pushes it to
 * onFeedbackLevelChange. Step and ramp methods move the level by Step through the same setter, and
 * ramps repeat every RampRate until StopRamp.
 */
using Janus.Debug;
using Janus.Timer;
using Janus.Utils;
using System;

namespace Janus.Components
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class LevelHandler : IDisposable
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(LevelHandler).FullName);
        private bool _disposed;

        /// <summary>
        /// True from a feedback-expecting Level set until levelUpdateTimer fires.
        /// </summary>
        private bool UpdateTimeRunning;

        private float _level;
        private float _levelTemp;
        /// <summary>
        /// Latest device report received during the hold window; cleared when the window ends.
        /// </summary>
        private float? _holdingLevel;

        /// <summary>
        /// Either +Step or -Step, added on every ramp tick.
        /// </summary>
        private float _rampDirection;

        private AsyncTimer levelUpdateTimer;
        private AsyncTimer levelRampTimer;

        /// <summary>
        /// Hold window started by each Level set, in the timer's units (RampRate uses the same
        /// units).
        /// </summary>
        public int LevelUpdateThrottleTime = 2000;

        public float MinLevel;

        public int Step = 1;

        public int RampRate = 200;

        public float MaxLevel = 100;

        public bool FeedbackExpected = true;

        public LevelCallback onOutputLevelChange { get; set; }

        public LevelCallback onFeedbackLevelChange { get; set; }

        public float SetPercentLevel
        {
            set
            {
                // The cast to Int16 drops any fraction before the Level setter clamps the value.
                Level = (Int16)Maths.Scale(value, 0, 100, this.MinLevel, this.MaxLevel);
            }
        }

        public float SetAnalogLevel
        {
            set
            {
                Level = (Int16)Maths.Scale(value, 0, 65535, this.MinLevel, this.MaxLevel);
            }
        }

        public float Level
        {
            get
            {
                // During the hold window reads return what was last requested, not the last
                // confirmed value.
                if (UpdateTimeRunning)
                {
                    return _levelTemp;
                }
                return _level;
            }

            set
            {
                float newLevel;
                // The in-range flag is ignored; out-of-range input is clamped, e.g. 130 with a
                // range of 0..100 becomes 100.
                _checkLevel(value, out newLevel);

                // With no output delegate nothing is stored and no timer starts; the request is
                // only logged.
                if (onOutputLevelChange != null)
                {
                    _levelTemp = newLevel;

                    if (FeedbackExpected)
                    {
                        UpdateTimeRunning = true;
                        // Each set starts the timer again, so the hold window is measured from the
                        // latest set.
                        levelUpdateTimer.Start(LevelUpdateThrottleTime);
                    }
                    else
                    {
                        _level = newLevel;
                    }

                    // Both delegates receive the requested value at once, before any device
                    // confirms it.
                    onOutputLevelChange(newLevel);

                    if (onFeedbackLevelChange != null)
                    {
                        onFeedbackLevelChange(newLevel);
                    }
                }
                else
                {
                    DBG.e("LevelControl Set onOutputLevelChange Delegate");
                }
            }
        }

        public float ForceLevel
        {
            set
            {
                // Sets both stored values directly, with no clamping, no timer and no callbacks.
                _level = value;
                _levelTemp = value;
            }
        }

        public int PercentLevel
        {
            get
            {
                return (int)Janus.Utils.Maths.Scale(Level, this.MinLevel, this.MaxLevel, 0, 100);
            }
        }

        public int AnalogLevel
        {
            get
            {
                return (int)Janus.Utils.Maths.Scale(Level, this.MinLevel, this.MaxLevel, 0, 65535);
            }
        }

        /// <summary>
        /// The range is stored as given and not checked, and both timers are built with their
        /// callbacks before any use.
        /// </summary>
        public LevelHandler(float minLevel, float maxLevel)
        {
            MaxLevel = maxLevel;
            MinLevel = minLevel;

            levelUpdateTimer = new AsyncTimer("LevelUpdateTimer");
            levelUpdateTimer.Callback = new TimerCallback(_onlevelUpdateTimer);
            levelRampTimer = new AsyncTimer("LevelRampTimer");
            levelRampTimer.Callback = new TimerCallback(_onlevelRampTimer);
        }

        /// <summary>
        /// Dispose local resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (levelUpdateTimer != null)
                    {
                        levelUpdateTimer.Dispose();
                    }
                    if (levelRampTimer != null)
                    {
                        levelRampTimer.Dispose();
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The final MinLevel assignment is reached only when neither comparison holds, such as for
        /// NaN.
        /// </summary>
        private bool _checkLevel(float level, out float newLevel)
        {
            if (level >= MinLevel && level <= MaxLevel)
            {
                newLevel = level;
                return true;
            }

            DBG.w(string.Format("Volume level out of range - (Min){0}, (MAX){1}, (VALUE){2}", MinLevel, MaxLevel, level));

            if (level < MinLevel)
            {
                newLevel = MinLevel;
                return false;
            }
            else if (level > MaxLevel)
            {
                newLevel = MaxLevel;
                return false;
            }

            newLevel = MinLevel;
            return false;
        }

        /// <summary>
        /// Replace _level
        /// </summary>
        /// <param name="level"></param>
        public void UpdateLevelToActualValue(float level)
        {
            DBG.v(string.Format("UpdateLevelToActualValue : {0}", level));
            if (UpdateTimeRunning)
            {
                // Only the newest report survives; it is applied when the hold window ends.
                _holdingLevel = level;
                DBG.v(string.Format("UpdateLevelToActualValue : _holdingLevel {0}", _holdingLevel));
                return;
            }

            _level = level;
            DBG.v(string.Format("UpdateLevelToActualValue : _level {0}", _level));
            if (onFeedbackLevelChange != null)
            {
                onFeedbackLevelChange(level);
            }
        }

        public void StepUp()
        {
            // Reads Level, which is the provisional value during a hold, so quick repeated steps
            // accumulate.
            Level += Step;
        }

        public void StepDown()
        {
            Level -= Step;
        }

        public void RampUp()
        {
            DBG.v("RampUp");

            _rampDirection = Step;

            DBG.v("Calling levelRampTimer.CreateTimerWithRepeat");
            // The repeating timer handles later steps, and the direct call below applies the first
            // step without waiting one period.
            levelRampTimer.CreateTimerWithRepeat(RampRate, RampRate);

            DBG.v("Calling _onLevelRampTimer");
            _onlevelRampTimer(levelRampTimer);

            DBG.v("Done RampUp");
        }

        public void RampDown()
        {
            DBG.v("RampDown");
            _rampDirection = Step * -1;

            DBG.v("Calling levelRampTimer.CreateTimerWithRepeat");
            levelRampTimer.CreateTimerWithRepeat(RampRate, RampRate);

            DBG.v("Calling _onLevelRampTimer");
            _onlevelRampTimer(levelRampTimer);

            DBG.v("Done RampDown");
        }

        public void StopRamp()
        {
            DBG.v("StopRamp");
            levelRampTimer.Stop();

            DBG.v("Done StopRamp");
        }

        private void _onlevelUpdateTimer(AsyncTimer firedBy)
        {
            DBG.v("_onlevelUpdateTimer - " + UpdateTimeRunning);
            // If FeedbackExpected was true and no report arrived, _level still holds the value
            // from before the set, and that value is what feedback reports here.
            UpdateTimeRunning = false;

            if (_holdingLevel.HasValue)
            {
                _level = _holdingLevel.Value;
            }

            if (onFeedbackLevelChange != null)
            {
                onFeedbackLevelChange(_level);
            }

            _holdingLevel = null;
        }

        private void _onlevelRampTimer(AsyncTimer firedBy)
        {
            // Ticks clamp at the range bounds, but the timer keeps firing until StopRamp.
            Level = Level + _rampDirection;
        }
    }
}
