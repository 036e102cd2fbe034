/*
 * Wraps the control system's CTimer as a named timer that can fire once or repeatedly, be
 * replaced, or be stopped from any thread. Every scheduling call goes through _schedule, which
 * under _sync disposes the current CTimer and arms a fresh one. _fire checks under the same lock
 * that the firing CTimer is still the current one, then runs Callback outside the lock and logs
 * anything it throws instead of passing it on.
 */
using Crestron.SimplSharp;
using System;

namespace Janus.Timer
{
    public delegate void TimerCallback(AsyncTimer firedBy);

    /// <summary>
    /// Named timer over the control system's CTimer. Each Create/Start replaces any pending schedule.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class AsyncTimer : IDisposable
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(AsyncTimer).FullName);

        private readonly object _sync = new object();
        private CTimer _timer;

        public string Name { get; private set; }

        public TimerCallback Callback { get; set; }

        public AsyncTimer(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Fires once after ms.
        /// </summary>
        public void CreateTimer(int ms)
        {
            // An Infinite period makes the CTimer fire only once.
            _schedule(ms, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Fires after due, then every period until stopped.
        /// </summary>
        public void CreateTimerWithRepeat(int due, int period)
        {
            _schedule(due, period);
        }

        /// <summary>
        /// Same as CreateTimer: fires once after ms and replaces any pending schedule.
        /// </summary>
        public void Start(int ms)
        {
            _schedule(ms, System.Threading.Timeout.Infinite);
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void _schedule(long due, long period)
        {
            lock (_sync)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                }
                CTimer timer = null;
                // timer is declared first so the delegate captures the variable and later sees its
                // own CTimer. Created with an Infinite due time, it cannot fire before _timer is
                // set, so _fire's check sees it as current.
                timer = new CTimer(delegate(object o) { _fire(timer); }, null, System.Threading.Timeout.Infinite);
                _timer = timer;
                timer.Reset(due, period);
            }
        }

        private void _fire(CTimer timer)
        {
            lock (_sync)
            {
                // A timer replaced or stopped since it was scheduled no longer fires.
                if (timer == null || timer != _timer)
                {
                    return;
                }
            }
            // Copied to a local so that a Callback cleared by another thread between the check and
            // the call does not give a null call.
            TimerCallback callback = Callback;
            if (callback == null)
            {
                return;
            }
            try
            {
                // Runs outside the lock, so a slow callback does not hold up Stop or a new
                // schedule coming from another thread.
                callback(this);
            }
            catch (Exception e)
            {
                DBG.e("Timer " + Name + " callback failed: " + e);
            }
        }
    }
}
