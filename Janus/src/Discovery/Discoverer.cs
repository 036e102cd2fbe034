using System;
using System.Runtime.InteropServices;

namespace Janus.Discovery
{
    /// <summary>
    /// Abstract class provides common interface for Discovery as well as ease of use
    /// </summary>
    /// <typeparam name="DeviceDescriptionType">The type of device description that will be returned</typeparam>
    [ComVisible(true)]
    public abstract class Discoverer<DeviceDescriptionType>
    {
        /// <summary>
        /// Common debug object
        /// </summary>
        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(Discoverer<DeviceDescriptionType>).FullName);

        /// <summary>
        /// Delegate for event handler
        /// </summary>
        /// <param name="discoverer">The discoverer that caused the event (mostly used for ease of programming in other languages)</param>
        /// <param name="theDevice">The device that was found</param>
        public delegate void DiscoveredEventHandler(Discoverer<DeviceDescriptionType> discoverer, DeviceDescriptionType theDevice);

        /// <summary>
        /// Raised when a new device is discovered
        /// </summary>
        private event DiscoveredEventHandler _DeviceDiscovered;

        /// <summary>
        /// Locker object to ensure event (un)registration are thread-safe
        /// </summary>
        private Janus.Utils.Sync DiscoveredEventHandlerLock = new Janus.Utils.Sync();

        /// <summary>
        /// Default constructor
        /// Note : it is marked as public, but should generally not be used
        /// </summary>
        public Discoverer()
        {
        }

        /// <summary>
        /// Start the discovery process.  When a device is found the DeviceDiscovered event will be called.
        /// </summary>
        public abstract void StartDiscovery();

        /// <summary>
        /// Stop the discovery.
        /// </summary>
        public abstract void StopDiscovery();

        /// <summary>
        /// Locks then adds the handler
        /// </summary>
        public event DiscoveredEventHandler DeviceDiscovered
        {
            add
            {
                try
                {
                    // The lock is taken inside the try, so the finally always runs Unlock, even if
                    // Lock itself throws.
                    DiscoveredEventHandlerLock.Lock();
                    _DeviceDiscovered += value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
            }

            remove
            {
                try
                {
                    DiscoveredEventHandlerLock.Lock();
                    _DeviceDiscovered -= value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
            }
        }

        /// <summary>
        /// Called to check for new device
        /// </summary>
        /// <param name="found">The device</param>
        protected void RaiseDiscovery(DeviceDescriptionType found)
        {
            DBG.d("RaiseDiscovery");

            // Handlers are added and removed under the lock, but the raise runs outside it on a
            // copy, so a handler removed on another thread may still get this call.
            var handler = _DeviceDiscovered;
            if (handler != null)
            {
                DBG.v("RaiseDiscovery1");
                // Handlers run on the caller's thread, and an exception from one stops the rest
                // and goes back to the caller.
                handler(this, found);
            }
        }

        /// <summary>
        /// Raised when a device goes offline
        /// </summary>
        private event DiscoveredEventHandler _DeviceOffline;

        /// <summary>
        /// Locks then adds the handler
        /// </summary>
        public event DiscoveredEventHandler DeviceOffline
        {
            add
            {
                try
                {
                    // DeviceOffline shares the same lock object as DeviceDiscovered, so add and
                    // remove on the two events are serialised against each other.
                    DiscoveredEventHandlerLock.Lock();
                    _DeviceOffline += value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
            }
            remove
            {
                try
                {
                    DiscoveredEventHandlerLock.Lock();
                    _DeviceOffline -= value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
            }
        }

        /// <summary>
        /// Called when a device goes offline
        /// </summary>
        /// <param name="offline">The device</param>
        protected void RaiseOffline(DeviceDescriptionType offline)
        {
            DBG.d("RaiseOffline");

            // Raised only when there are subscribers; with none, an offline notice is dropped
            // without any error.
            var handler = _DeviceOffline;
            if (handler != null)
            {
                DBG.v("RaiseOffline1");
                handler(this, offline);
            }
        }
    }
}
