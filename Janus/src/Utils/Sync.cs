/*
 * Sync wraps a Crestron CCriticalSection with explicit Lock and Unlock calls and the standard
 * dispose pattern. Locker builds on a Sync: Acquire enters the section and returns the Locker
 * itself. Disposing that returned object leaves the section, so a using block around Acquire
 * scopes the lock. Every Lock or Acquire must be matched by exactly one Unlock or Dispose.
 */
using Crestron.SimplSharp;
using System;

namespace Janus.Utils
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Sync : IDisposable
    {
        private CCriticalSection _lock = new CCriticalSection();
        private bool _disposed;

        public void Lock()
        {
            _lock.Enter();
        }

        public void Unlock()
        {
            _lock.Leave();
        }


        #region IDisposable Members

        ~Sync()
        {
            // Passes false so the critical section is not touched from the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Disposing releases the critical section; it is not left here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _lock.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Locker : IDisposable
    {
        Sync _sync = new Sync();

        public IDisposable Acquire()
        {
            
            _sync.Lock();
            // Returning this means the caller's Dispose releases the lock rather than tearing
            // anything down.
            return this;
        }
        public void Dispose()
        {
            // Each call leaves the section once, so it must pair with exactly one earlier Acquire.
            _sync.Unlock();
        }
    }
}
