using Janus.Comms;
using Janus.Debug;
using Janus.Timer;
using System;
using System.Linq;
using System.Text;

namespace Janus.MessageHandler
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class MessageHandler : MessageHandlerBase
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(MessageHandler).FullName);
        protected int SPACING_CHAR_CONNECTION_RETRY = 1;
        protected int ECHO_CHAR_CONNECTION_TIMEOUT;

        private string _inputBuffer;
        private bool _hasSerialEcho;
        private bool _characterSpacing;
        private string _spacedData;
        private AsyncTimer _echoTimer;
        private int _spacedTimeout;
        private int _spacedRetry;
        private char _spacedChar;
        private CommsInterface _comms;

        public MessageHandler()
            : base()
        {

        }

        public virtual void Initialize(CommsInterface comms)
        {
            DBG.d("Initialized message handler");
            Initialize();
            // When the transport is swapped, the old one is detached, disconnected and disposed,
            // so its events stop reaching this handler.
            if (_comms != null)
            {
                _comms.onConnectionStatusChanged -= OnConnectionStatusChanged;
                _comms.onReceivedFromNetwork -= OnReceivedFromNetwork;
                _comms.Disconnect();
                _comms.Dispose();
            }
            _comms = comms;
            _comms.onConnectionStatusChanged += OnConnectionStatusChanged;
            _comms.onReceivedFromNetwork += OnReceivedFromNetwork;
        }

        public void Initialize(CommsInterface comms, bool serialecho, bool characterSpacing)
        {
            Initialize(comms);
            // These flags are set after Initialize(comms), which leaves them unchanged.
            _hasSerialEcho = serialecho;
            _characterSpacing = characterSpacing;
        }

        protected override void Dispose(bool disposing)
        {
            DBG.d(string.Concat(this.ToString(), "#", this.GetHashCode().ToString("X8"), ".Dispose, _comms: ", _comms));
            if (_comms != null)
            {
                _comms.onConnectionStatusChanged -= OnConnectionStatusChanged;
                _comms.onReceivedFromNetwork -= OnReceivedFromNetwork;
                _comms.Disconnect();
                _comms.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the new input buffer to be used at the next sent of on input to handle
        /// a special message that does not necessarily fall into the normal use 
        /// case for the protocol
        /// </summary>
        /// <param name="inputBuffer"></param>
        /// <param name="lastSent"></param>
        /// <returns>The new value for inputBuffer variable, or null</returns>
        protected virtual string OnHandleSpecialCaseInput(string inputBuffer, MessageItem lastSent)
        { return null; }

        /// <summary>
        /// Process the input from the last response/command and deal with it
        /// accordingly.
        /// </summary>
        /// <param name="inputBuffer">access to the input buffer to make use of it</param>
        /// <param name="lastSent">The message that was responsible for this response</param>
        /// <param name="more">output - indicates that the response is not yet complete and more processing is to come</param>
        /// <param name="async"> indicates whether or not the response was solicited or just lets us know all input should be handled now</param>
        /// <returns>the new inputBuffer after handling, null to indicate try again when we have more - NOTE, its assumed that you've processed
        /// all of the inputBuffer</returns>
        protected virtual string OnHandleInput(string inputBuffer, MessageItem lastSent, out bool more, out bool async)
        {
            more = false;
            async = false;
            return "";
        }

        /// <summary>
        /// Process the input from the last response/command and deal with it
        /// accordingly because the connection was lost.
        /// </summary>
        /// <param name="inputBuffer">access to the input buffer to make use of it</param>
        /// <param name="lastSent">The message that was responsible for this response</param>
        /// <param name="retryLastSent">output - Flags if the last message that was sent should be retried when connection is restored...
        /// Set false when last sent should not be retried.</param>
        /// <returns>the new inputBuffer after handling, null to discard the current inputBuffer (handled)</returns>
        protected virtual string OnHandleInputOnClose(string inputBuffer, MessageItem lastSent, out bool retryLastSent)
        {
            retryLastSent = false;
            return null;
        }

        protected void ClearInputBuffer()
        {
            _inputBuffer = "";
        }

        protected override void SendToNetwork(MessageItem msg)
        {
            if (_comms == null)
            {
                DBG.w("Message sent before comms initialised: " + msg + ", " + (msg == null ? "" : msg.Message));
                return;
            }

            // In character spacing mode a text message's queue timer is started in the spaced branch instead.
            if (!msg.InhibitTimer && (!_characterSpacing || msg.Message.GetType() == typeof(byte[]) || msg.Message is HTTPMsg))
            {
                StartQueueTimer(msg.Timeout, msg.Retries);
            }
            // Only an exact byte[] type is sent raw; other payloads go to the HTTP or text paths.
            if (msg.Message.GetType() == typeof(byte[]))
            {
                DBG.dbin("COMMS > ", (byte[])msg.Message, "COMMS");
                _comms.SendData((byte[])msg.Message);
            }
            else if (msg.Message is HTTPMsg)
            {
                DBG.d("COMMS > Use of MessageHandler for HTTP[S] is deprecated", "COMMS");
                ExtendedCommsInterface extended = _comms as ExtendedCommsInterface;
                extended.SendData(msg.Message);
            }
            else if (!_characterSpacing)
            {
                byte[] bytes = ENCODING.GetBytes(msg.Message.ToString().ToCharArray());
                DBG.dbin("COMMS > ", bytes, "COMMS");
                _comms.SendData(bytes);
            }
            else
            {
                DBG.d("COMMS > SerialControllable");
                string parm = msg.Message.ToString();
                if (!msg.InhibitTimer)
                {
                    StartQueueTimer(msg.Timeout, msg.Retries);
                }
                StartEchoTimer();
                // Only the first character is sent now. The rest go out one at a time from
                // SendNextSpacedChar as echoes arrive.
                _spacedChar = parm[0];

                byte[] first = ENCODING.GetBytes(_spacedChar.ToString().ToCharArray());
                DBG.dbin("COMMS > ", first, "COMMS");
                _comms.SendData(first);

                _spacedData = parm.Substring(1);
                _spacedTimeout = msg.Timeout;
                _spacedRetry = msg.Retries;
            }
        }

        protected override void _connect()
        {
            // Discards partial data left from any earlier connection.
            _inputBuffer = "";
            _comms.Connect();
        }

        protected override void _disconnect()
        {
            if (_echoTimer != null)
            {
                _echoTimer.Stop();
            }
            _comms.Disconnect();
        }

        protected override void OnConnectionStatusChanged(bool connected)
        {
            // Connection lost.
            if (!connected)
            {
                MessageItem lastSent = _currentMessage;
                bool retryLastSent;
                string inputBuffer = OnHandleInputOnClose(_inputBuffer, lastSent, out retryLastSent);

                // A null from the close handler means the buffer was dealt with. The buffer is
                // then left as it is, and a retry is forced.
                if (inputBuffer == null)
                {
                    // Assume it always should be retried when nothing returned.
                    retryLastSent = true;
                }
                else
                {
                    _inputBuffer = inputBuffer;
                }

                // No longer waiting for response
                if (_currentMessage != null)
                {
                    // Reset, allowing retry sender to resend messages.
                    _currentMessage = null;
                    if (retryLastSent)
                    {
                        // Retry queue items go back into the message list in their original order,
                        // each marked as queued, under the messages lock.
                        while (_lstRetry.Count > 0)
                        {
                            MessageItem retryingMsg = _lstRetry.First();
                            _lstRetry.RemoveAt(0); // Remove from retry queue.
                            try
                            {
                                _messagesLock.Lock();
                                retryingMsg.markAsQueued();
                                _lstMessages.Add(retryingMsg); // Add to history queue
                            }
                            finally
                            {
                                _messagesLock.Unlock();
                            }
                        }
                    }
                }
            }
            // The base handler runs after requeueing, so it sees the restored queue.
            base.OnConnectionStatusChanged(connected);
        }

        protected void OnReceivedFromNetwork(byte[] rxData)
        {
            MessageItem lastSent = _currentMessage;

            DBG.dbin("COMMS < ", rxData, "COMMS");
            // Bytes are decoded with ENCODING and appended, so a frame split over several reads is
            // completed on later calls.
            _inputBuffer += ENCODING.GetString(rxData, 0, rxData.Length);
            DBG.v("OnReceivedFromNetwork inputBuffer = " + _inputBuffer, "INPUT_BUFFER");

            if (_hasSerialEcho && _characterSpacing)
            {
                // Each received echo cancels the resend timer and releases the next character.
                StopEchoTimer();
                SendNextSpacedChar();
            }

            // The special-case hook runs before normal parsing and may replace the whole buffer.
            string newInputBuffer = OnHandleSpecialCaseInput(_inputBuffer, lastSent);
            if (newInputBuffer != null)
            {
                _inputBuffer = newInputBuffer;
                DBG.v("_onReceivedFromNetwork special case, inputBuffer = " + _inputBuffer, "INPUT_BUFFER");
            }

            // Decode Messages

            if (_inputBuffer.Length > 0)
            {
                MessageItem msg = _currentMessage;
                bool handled = false;

                bool ok = true;
                newInputBuffer = _inputBuffer;

                // OnHandleInput is called repeatedly. Each non-empty result replaces the buffer and
                // is parsed again, and a null or empty result ends the loop.
                while (!string.IsNullOrEmpty(newInputBuffer))
                {
                    bool possibleMulti = false;
                    bool moreComing = false;
                    bool async = false;

                    try
                    {
                        newInputBuffer = OnHandleInput(_inputBuffer, lastSent, out possibleMulti, out async);
                        moreComing = possibleMulti;
                        if (newInputBuffer == null)
                        {
                            DBG.d("_onReceivedFromNetwork nothing more to process (handled = " + handled + ", moreComing = " + possibleMulti + ")");
                            continue;
                        }

                        // The first solicited, complete reply marks the current message handled;
                        // later frames do not clear that.
                        if (!async && !handled)
                        {
                            handled = !moreComing;
                        }

                        _inputBuffer = newInputBuffer;
                        DBG.d("_onReceivedFromNetwork complete message, handled = " + handled + " more = " + moreComing + " async = " + async + " input len = " + (_inputBuffer == null ? 0 : _inputBuffer.Length) + " inputBuffer = " + _inputBuffer);
                    }
                    catch (Exception except)
                    {
                        Debug.Debug.LogException(except);
                        DBG.e("Exception in OnReceivedFromNetwork: " + except);
                        _inputBuffer = "";
                        newInputBuffer = null;

                        ok = false;
                    }
                }

                // Moves on after an exception, or after a handled reply, provided _currentMessage
                // was not replaced during parsing.
                if (!ok || handled && _currentMessage == msg)
                {
                    if (!DelayNextMessage())
                    {
                        SendNextMessage();
                    }
                }
            }
        }

        private void StartEchoTimer()
        {
            // Echo resend is off unless ECHO_CHAR_CONNECTION_TIMEOUT is above zero.
            if (ECHO_CHAR_CONNECTION_TIMEOUT > 0)
            {
                StopEchoTimer();
                _echoTimer = new AsyncTimer("EchoTimer");
                _echoTimer.Callback = new TimerCallback(EchoTimeOut);
                _echoTimer.CreateTimer(ECHO_CHAR_CONNECTION_TIMEOUT);
            }
        }

        private void EchoTimeOut(AsyncTimer firedBy)
        {
            // Re-arms itself, so the current character is resent every timeout until an echo
            // arrives.
            StartEchoTimer();
            byte[] bytes = ENCODING.GetBytes(_spacedChar.ToString().ToCharArray());
            _comms.SendData(bytes);
        }

        private void StopEchoTimer()
        {
            if (_echoTimer != null)
            {
                _echoTimer.Stop();
            }
        }

        private void SendNextSpacedChar()
        {
            DBG.d("_sendNextSpacedChar ");
            if (_spacedData != null && _spacedData.Length > 0)
            {
                _spacedChar = _spacedData[0];
                _spacedData = _spacedData.Substring(1);

                // No echo timer is started after the last character.
                if (_spacedData != "")
                {
                    StartEchoTimer();
                }
                byte[] bytes = ENCODING.GetBytes(_spacedChar.ToString().ToCharArray());
                _comms.SendData(bytes);
            }
        }
    }
}
