using Janus.Comms;
using Janus.Debug;
using Janus.Timer;
using Janus.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Janus.MessageHandler
{
    /// <summary>
    /// How a queued message treats others with the same tag
    /// </summary>
    public enum BlockTagsType
    {
        /// <summary>Always queued</summary>
        NONE,
        /// <summary>Not queued while a message with the same tag is waiting to be sent</summary>
        SINGLE
    }

    /// <summary>
    /// One message for the MessageHandler queue, with the time to wait for its reply
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class MessageItem
    {
        /// <summary>
        /// The payload: a string, a byte[] or an HTTPMsg
        /// </summary>
        public object Message { get; private set; }

        public string Tag { get; private set; }

        public BlockTagsType BlockType { get; private set; }

        /// <summary>
        /// Milliseconds to wait for the reply; 0 or less takes the handler's CONNECTION_TIMEOUT
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Resends left after a lost reply; below 0 takes the handler's CONNECTION_RETRY when sent
        /// </summary>
        public int Retries { get; set; }

        /// <summary>
        /// No reply is awaited: no timeout runs and the queue goes straight on to the next message
        /// </summary>
        public bool InhibitTimer { get; set; }

        /// <summary>
        /// Sent through SendImmediateMessage: goes ahead of the queue, and before the link is ready
        /// </summary>
        internal bool Immediate { get; set; }

        public MessageItem(object message, string tag, BlockTagsType blockType, int timeout)
        {
            Message = message;
            Tag = tag;
            BlockType = blockType;
            Timeout = timeout;
            Retries = -1;
        }

        /// <summary>
        /// Back in the queue: the message gets a full set of retries when it is next sent
        /// </summary>
        public void markAsQueued()
        {
            Retries = -1;
        }

        public override string ToString()
        {
            return "MessageItem[" + Tag + "]";
        }
    }

    /// <summary>
    /// The queue engine: messages go out one at a time, each waits for its reply (or its timeout
    /// and retries), the link is re-made when it drops, and idle time is filled with polls and
    /// heartbeats. Subclasses supply the transport (_connect, _disconnect, SendToNetwork).
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public abstract class MessageHandlerBase : IDisposable
    {
        private static readonly Debug.Debug DBG = new Debug.Debug(typeof(MessageHandlerBase).FullName);

        /// <summary>
        /// Maps each char 0-255 to the one byte of the same value, and back
        /// </summary>
        protected static readonly Encoding BYTE_ENCODING = Encoding.Latin1;

        protected Encoding ENCODING = Encoding.ASCII;
        protected int CONNECTION_TIMEOUT = 5000;  // ms to wait for a reply
        protected int CONNECTION_RETRY = 1;       // resends before giving up on a reply
        protected int PING_TIME_PERIOD = 30000;   // ms without traffic before a heartbeat, 0 for none
        protected int RECONNECT_DELAY = 2000;     // ms before a dropped link is re-made

        protected MessageItem _currentMessage;                                 // sent, reply awaited
        protected List<MessageItem> _lstMessages = new List<MessageItem>();    // waiting to be sent
        protected List<MessageItem> _lstRetry = new List<MessageItem>();       // sent, not yet answered
        protected Sync _messagesLock = new Sync();

        private AsyncTimer _queueTimer;
        private AsyncTimer _pingTimer;
        private AsyncTimer _reconnectTimer;
        private int _queueTimeout;
        private int _queueRetries;
        private bool _isConnected;    // the comms link is up
        private bool _isReady;        // OnConnected has run: the queue may flow
        private bool _wantConnected;  // Connect was called and Disconnect was not
        private bool _disconnecting;  // inside Disconnect(bool)
        private bool _disposed;

        public event ConnectionStatusChangedEventHandler ConnectionStatusChanged;

        protected MessageHandlerBase()
        {
            _pingTimer = new AsyncTimer("PingTimer");
            _pingTimer.Callback = new TimerCallback(_onPingTimer);
            _reconnectTimer = new AsyncTimer("ReconnectTimer");
            _reconnectTimer.Callback = new TimerCallback(_onReconnectTimer);
        }

        /// <summary>
        /// True once the link is up and OnConnected has marked it ready
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
        }

        #region Subclass hooks

        protected abstract void SendToNetwork(MessageItem msg);

        protected abstract void _connect();

        protected abstract void _disconnect();

        /// <summary>
        /// Called when the link is up. The base marks it ready and starts the queue; an override
        /// with a handshake calls this once the handshake is answered.
        /// </summary>
        protected virtual void OnConnected()
        {
            bool wasReady;
            bool idle;
            try
            {
                _messagesLock.Lock();
                if (!_isConnected)
                {
                    DBG.w("OnConnected while not connected, ignored");
                    return;
                }
                wasReady = _isReady;
                _isReady = true;
                idle = _currentMessage == null;
            }
            finally
            {
                _messagesLock.Unlock();
            }

            DBG.i("Link ready");
            _restartPingTimer();
            if (!wasReady)
            {
                _raiseConnectionStatusChanged(true);
            }
            // A handshake still waiting for its reply moves the queue on itself once answered.
            if (idle)
            {
                SendNextMessage();
            }
        }

        /// <summary>
        /// Called with nothing left to send; a poller queues its next request here
        /// </summary>
        protected virtual void SendNextPoll()
        {
        }

        /// <summary>
        /// Called after PING_TIME_PERIOD without traffic; queue something that gets a reply
        /// </summary>
        protected virtual void OnSendHeartbeat()
        {
            DBG.v("OnSendHeartbeat");
        }

        /// <summary>
        /// Return true to hold back the next message, after arranging to call SendNextMessage later
        /// </summary>
        protected virtual bool DelayNextMessage()
        {
            return false;
        }

        /// <summary>
        /// The comms link changed state (wired to the comms' onConnectionStatusChanged)
        /// </summary>
        protected virtual void OnConnectionStatusChanged(bool connected)
        {
            DBG.d("OnConnectionStatusChanged " + connected);
            if (connected)
            {
                try
                {
                    _messagesLock.Lock();
                    _isConnected = true;
                    _currentMessage = null;
                }
                finally
                {
                    _messagesLock.Unlock();
                }
                _reconnectTimer.Stop();
                OnConnected();
                return;
            }

            bool wasConnected;
            bool wasReady;
            try
            {
                _messagesLock.Lock();
                wasConnected = _isConnected;
                wasReady = _isReady;
                _isConnected = false;
                _isReady = false;
                _currentMessage = null;
                _stopQueueTimer();
                // Handshakes and the like belong to the link that has gone.
                _lstMessages.RemoveAll(m => m.Immediate);
            }
            finally
            {
                _messagesLock.Unlock();
            }
            _pingTimer.Stop();

            if (wasReady)
            {
                _raiseConnectionStatusChanged(false);
            }
            if (_disconnecting || _disposed)
            {
                return; // Disconnect(bool) is in charge
            }
            if (wasConnected)
            {
                DBG.w("Connection lost");
                Disconnect(false);  // release the comms, keep what was unanswered
            }
            if (_wantConnected)
            {
                _scheduleReconnect();
            }
        }

        #endregion

        #region Queue

        /// <summary>
        /// Queue a message. A SINGLE message is dropped while one with its tag is waiting.
        /// </summary>
        protected void AddMessage(MessageItem item)
        {
            bool idle;
            try
            {
                _messagesLock.Lock();
                if (_isBlocked(item))
                {
                    return;
                }
                item.markAsQueued();
                _lstMessages.Add(item);
                idle = _currentMessage == null && _isReady;
            }
            finally
            {
                _messagesLock.Unlock();
            }
            if (idle)
            {
                SendNextMessage();
            }
        }

        /// <summary>
        /// Send a message ahead of the queue (after any other immediate ones), even before the link
        /// is ready. It goes now when no reply is awaited, else as soon as that reply is in.
        /// </summary>
        protected void SendImmediateMessage(MessageItem item)
        {
            bool idle;
            try
            {
                _messagesLock.Lock();
                if (_isBlocked(item))
                {
                    return;
                }
                item.markAsQueued();
                item.Immediate = true;
                int index = _lstMessages.FindIndex(m => !m.Immediate);
                _lstMessages.Insert(index < 0 ? _lstMessages.Count : index, item);
                idle = _currentMessage == null;
            }
            finally
            {
                _messagesLock.Unlock();
            }
            if (idle)
            {
                SendNextMessage();
            }
        }

        /// <summary>
        /// The current message is done with (answered or given up): send the next one, or ask for
        /// a poll when nothing is waiting.
        /// </summary>
        protected void SendNextMessage()
        {
            bool poll = false;
            try
            {
                _messagesLock.Lock();
                _stopQueueTimer();
                if (_currentMessage != null)
                {
                    _lstRetry.Remove(_currentMessage);
                    _currentMessage = null;
                }

                while (_isConnected && _currentMessage == null)
                {
                    if (_lstMessages.Count == 0 || !(_isReady || _lstMessages[0].Immediate))
                    {
                        poll = _isReady && _lstMessages.Count == 0;
                        break;
                    }
                    MessageItem next = _lstMessages[0];
                    _lstMessages.RemoveAt(0);
                    if (next.Timeout <= 0)
                    {
                        next.Timeout = CONNECTION_TIMEOUT;
                    }
                    if (next.Retries < 0)
                    {
                        next.Retries = CONNECTION_RETRY;
                    }
                    DBG.v("SendNextMessage " + next + ", " + _lstMessages.Count + " waiting");
                    if (!next.InhibitTimer)
                    {
                        _currentMessage = next;
                        _lstRetry.Add(next);
                    }
                    _restartPingTimer();
                    SendToNetwork(next);
                }
            }
            finally
            {
                _messagesLock.Unlock();
            }
            if (poll)
            {
                SendNextPoll();
            }
        }

        /// <summary>
        /// Wait timeout ms for the reply to the current message, then resend it up to retries times
        /// </summary>
        protected void StartQueueTimer(int timeout, int retries)
        {
            try
            {
                _messagesLock.Lock();
                _stopQueueTimer();
                _queueTimeout = timeout > 0 ? timeout : CONNECTION_TIMEOUT;
                _queueRetries = retries;
                // A new timer per wait, so a callback already under way for an old wait can tell
                // it is stale.
                _queueTimer = new AsyncTimer("QueueTimer");
                _queueTimer.Callback = new TimerCallback(_onQueueTimer);
                _queueTimer.Start(_queueTimeout);
            }
            finally
            {
                _messagesLock.Unlock();
            }
        }

        /// <summary>
        /// The reply to the current message is in: stop waiting for it
        /// </summary>
        protected void NetworkResponseReceived()
        {
            try
            {
                _messagesLock.Lock();
                _stopQueueTimer();
                if (_currentMessage != null)
                {
                    _lstRetry.Remove(_currentMessage);
                }
            }
            finally
            {
                _messagesLock.Unlock();
            }
            _restartPingTimer();
        }

        /// <summary>
        /// The device has shown it is alive: put off the next heartbeat
        /// </summary>
        protected void HeartbeatReceived()
        {
            _restartPingTimer();
        }

        private bool _isBlocked(MessageItem item)
        {
            if (item.BlockType == BlockTagsType.SINGLE && _lstMessages.Any(m => m.Tag == item.Tag))
            {
                DBG.v("Not queued, " + item.Tag + " is already waiting");
                return true;
            }
            return false;
        }

        private void _stopQueueTimer()
        {
            if (_queueTimer != null)
            {
                _queueTimer.Stop();
                _queueTimer.Dispose();
                _queueTimer = null;
            }
        }

        private void _onQueueTimer(AsyncTimer firedBy)
        {
            MessageItem msg;
            try
            {
                _messagesLock.Lock();
                if (firedBy != _queueTimer || _disposed)
                {
                    return; // stale: the reply came in or the wait was replaced
                }
                _stopQueueTimer();
                msg = _currentMessage;
                if (msg == null || !_isConnected)
                {
                    return;
                }
                if (_queueRetries > 0)
                {
                    msg.Retries = _queueRetries - 1;
                    DBG.w("No reply to " + msg + ", resending (" + msg.Retries + " retries left)");
                    // SendToNetwork starts the next wait; it is started here for items that do not.
                    StartQueueTimer(_queueTimeout, msg.Retries);
                    SendToNetwork(msg);
                    return;
                }
            }
            finally
            {
                _messagesLock.Unlock();
            }

            DBG.e("No reply to " + msg + " after its retries, reconnecting");
            Disconnect(true);
            if (_wantConnected)
            {
                _scheduleReconnect();
            }
        }

        #endregion

        #region Timers

        private void _restartPingTimer()
        {
            if (PING_TIME_PERIOD > 0 && _isReady && !_disposed)
            {
                _pingTimer.Start(PING_TIME_PERIOD);
            }
        }

        private void _onPingTimer(AsyncTimer firedBy)
        {
            if (_isReady && !_disposed)
            {
                OnSendHeartbeat();
                _restartPingTimer();
            }
        }

        private void _scheduleReconnect()
        {
            if (!_disposed)
            {
                DBG.i("Reconnecting in " + RECONNECT_DELAY + "ms");
                _reconnectTimer.Start(RECONNECT_DELAY);
            }
        }

        private void _onReconnectTimer(AsyncTimer firedBy)
        {
            if (_wantConnected && !_isConnected && !_disposed)
            {
                DBG.i("Reconnect");
                _safeConnect();
            }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Reset the link state; subclasses call this when they are given their comms
        /// </summary>
        protected void Initialize()
        {
            try
            {
                _messagesLock.Lock();
                _stopQueueTimer();
                _currentMessage = null;
                _isConnected = false;
                _isReady = false;
            }
            finally
            {
                _messagesLock.Unlock();
            }
            _pingTimer.Stop();
        }

        /// <summary>
        /// Open the link, and keep re-making it when it drops, until Disconnect
        /// </summary>
        public void Connect()
        {
            DBG.d("Connect");
            _wantConnected = true;
            _reconnectTimer.Stop();
            if (!_isConnected)
            {
                _safeConnect();
            }
        }

        /// <summary>
        /// Close the link and stop re-making it. Messages still waiting stay queued.
        /// </summary>
        public void Disconnect()
        {
            DBG.d("Disconnect");
            _wantConnected = false;
            _reconnectTimer.Stop();
            Disconnect(false);
        }

        /// <summary>
        /// Close the link and open it again
        /// </summary>
        public void Reconnect()
        {
            DBG.d("Reconnect");
            _wantConnected = true;
            _reconnectTimer.Stop();
            Disconnect(false);
            _safeConnect();
        }

        /// <summary>
        /// Close the comms. Unless discardRetryQueue, messages sent but not answered are sent again
        /// once the link is back.
        /// </summary>
        protected virtual void Disconnect(bool discardRetryQueue)
        {
            DBG.d("Disconnect(" + discardRetryQueue + ")");
            try
            {
                _messagesLock.Lock();
                _stopQueueTimer();
                if (discardRetryQueue)
                {
                    _lstRetry.Clear();
                }
                _disconnecting = true;
            }
            finally
            {
                _messagesLock.Unlock();
            }
            _pingTimer.Stop();
            try
            {
                _disconnect();
            }
            catch (Exception e)
            {
                Debug.Debug.LogException(e);
            }
            finally
            {
                _disconnecting = false;
            }
            // When the comms raised nothing (already closed), the link is taken down here.
            if (_isConnected || _isReady)
            {
                _disconnecting = true;
                try
                {
                    OnConnectionStatusChanged(false);
                }
                finally
                {
                    _disconnecting = false;
                }
            }
        }

        private void _safeConnect()
        {
            try
            {
                _connect();
            }
            catch (Exception e)
            {
                Debug.Debug.LogException(e);
                DBG.e("Connect failed: " + e.Message);
                if (_wantConnected)
                {
                    _scheduleReconnect();
                }
            }
        }

        private void _raiseConnectionStatusChanged(bool connected)
        {
            ConnectionStatusChangedEventHandler handler = ConnectionStatusChanged;
            if (handler != null)
            {
                try
                {
                    handler(connected);
                }
                catch (Exception e)
                {
                    Debug.Debug.LogException(e);
                }
            }
        }

        #endregion

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            bool wasReady = _isReady;
            _disposed = true;
            _wantConnected = false;
            try
            {
                _messagesLock.Lock();
                _stopQueueTimer();
                _isConnected = false;
                _isReady = false;
                _currentMessage = null;
            }
            finally
            {
                _messagesLock.Unlock();
            }
            if (disposing)
            {
                _pingTimer.Dispose();
                _reconnectTimer.Dispose();
            }
            if (wasReady)
            {
                _raiseConnectionStatusChanged(false);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
