/*
 * Adapts the generic message queue to the framed protocol of the MA series device. On connect it
 * sends an initialize request ahead of the queue and holds back base connection completion until a
 * matching reply arrives or InitComplete is called. OnHandleInput takes at most one frame per
 * call: a '#' start, device id, response type, length byte, data and a trailing '\r'.
 * processPacket sends the data and the last message's tag to the parent. Polls are scheduled
 * through _pollTimer, which calls the parent's Poll, and heartbeats are delegated to the parent as
 * well.
 */
using System.Text;
using Janus.Debug;
using Crestron.SimplSharp;
using Janus.Timer;
using System;
using Janus.MessageHandler;

namespace Janus.Crestron.JBL.MA_Series
{
    class JBL_MA_MsgHandler : MessageHandler.MessageHandler
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(JBL_MA_MsgHandler).FullName);

        public const int LOW_PRIORITY = -1;
        public const int STANDARD_PRIORITY = 0;
        public const int HIGH_PRIORITY = 1;

        // Parent device
        private MaSeries _parent;
        private AsyncTimer _pollTimer;

        public JBL_MA_MsgHandler(MaSeries parent)
            : base()
        {
            _parent = parent;

            // Timeout and retry settings for the base queue, in the same units as PING_TIME_PERIOD
            // below.
            CONNECTION_TIMEOUT = 3000;
            CONNECTION_RETRY = 2;
            PING_TIME_PERIOD = 10000;         // 10 seconds

            // JBL ASCII encoding only supports 127 chars
            // so switching to byte encoding.
            ENCODING = BYTE_ENCODING;

            _pollTimer = new AsyncTimer("Poll");
            _pollTimer.Callback = new TimerCallback(PollTimeOut);
        }


        protected override void OnConnected()
        {
            // Replaces the base behavior, so the connection counts as complete only after the init
            // exchange.
            sendInit();
        }

        internal void sendInit()
        {
            string prompt = "#P\u0001ð\r";
            MessageItem init = new MessageItem(prompt, "INITIALIZE_REQUEST", BlockTagsType.SINGLE, 2000);
            // Sent through SendImmediateMessage so it goes out ahead of anything already queued.
            SendImmediateMessage(init);
        }

        public void InitComplete()
        {
            // Lets the parent complete the connection when it recognizes the init reply itself.
            base.OnConnected();
        }

        internal void SendMessage(MessageItem messageItem)
        {
            AddMessage(messageItem);
        }

        protected override void SendNextPoll()
        {
            _pollTimer.Stop();
            // Stopping first leaves only one poll pending however often this is called; the poll
            // runs 2500 after the latest call.
            _pollTimer.CreateTimer(2500);
        }

        void PollTimeOut(AsyncTimer firedBy)
        {
            DBG.i("_pollTimeOut()");
            _pollTimer.Stop();
            _parent.Poll();
        }

        protected void processPacket(string packet, MessageItem lastSent)
        {

            // Fixed layout: index 1 is the device id, 2 the response type, 3 the data length, and
            // data starts at 4.
            byte deviceId = Convert.ToByte(packet[1]);
            byte responseType = Convert.ToByte(packet[2]);
            byte dataLength = Convert.ToByte(packet[3]);
            string data = packet.Substring(4, dataLength);

            // ERROR
            if (responseType == 0x85 || responseType == 0x83)
            {
                DBG.dbin("Command Error ", System.Text.Encoding.ASCII.GetBytes(packet));
            }
            else
            {
                HeartbeatReceived();
                // Unsolicited frames reach the parent with an empty tag.
                _parent.OnCompleteMessageReceived(deviceId, data, lastSent == null || lastSent.Tag == null ? "" : lastSent.Tag);
            }
        }

        protected override string OnHandleInput(string inputBuffer, MessageItem lastSent, out bool more, out bool async)
        {
            more = false;
            // With nothing outstanding, any input counts as unsolicited.
            async = lastSent == null;
            DBG.v("OnHandleInput inputBuffer  - " + DBG.SafeString(inputBuffer));
            string newinputBuffer = inputBuffer;

            // This sequence anywhere in the buffer sets the model, completes the connection, and
            // drops the whole buffer by returning empty.
            if (newinputBuffer.Contains("#P\0\u0001\u0001"))
            {
                _parent.SetModel(MaSeries.ModelID.Model_MA510);
                base.OnConnected();

                this.NetworkResponseReceived();

                return "";
            }

            while (newinputBuffer.Length > 0)
            {
                int index = newinputBuffer.IndexOf('#');

                if (index < 0)
                {
                    // Input with no '#' cannot start a frame, so it is all discarded.
                    newinputBuffer = "";
                    async = true;
                    break;
                }

                // The length byte has not arrived yet; null tells the caller to wait for more
                // input.
                if (newinputBuffer.Length <= index + 3)
                {
                    newinputBuffer = null;
                    break;
                }

                byte dataLength = Convert.ToByte(newinputBuffer[index + 3]);

                // A frame spans length + 5 chars: '#', three header chars, the data and '\r'. For
                // example, '#' at 0 with length 3 needs 8 chars, with '\r' at 7.
                if (index + dataLength + 5 > newinputBuffer.Length)
                {
                    newinputBuffer = null;
                    break;
                }

                if (newinputBuffer[index + dataLength + 4] != '\r')
                {
                    DBG.w("Invalid message: " + DBG.SafeString(newinputBuffer.Substring(index, dataLength + 4)));
                    // Skips just past this '#' so the scan resumes at the next candidate start.
                    newinputBuffer = newinputBuffer.Substring(index + 1);
                    continue;
                }

                DBG.v("dataLength :: " + dataLength);
                string processData = newinputBuffer.Substring(index, dataLength + 5);
                DBG.v("processData :: " + DBG.SafeString(processData));

                // A frame is treated as the reply when its device id matches the second char of
                // the last sent message.
                if (lastSent != null && processData[1] == lastSent.Message.ToString()[1])
                {
                    this.NetworkResponseReceived();
                    this.processPacket(processData, lastSent);
                }
                else
                {
                    this.processPacket(processData, null);
                    async = true;
                }

                newinputBuffer = newinputBuffer.Substring(index + dataLength + 5);
                // Only one frame is taken per call; the base loop calls again with the remainder.
                break;
            }

            // Null also covers a call that consumed nothing, so the base loop stops instead of
            // spinning on the same input.
            if (newinputBuffer == null || newinputBuffer.Length == inputBuffer.Length)
            {
                return null;
            }

            return newinputBuffer;
        }

        protected override void OnSendHeartbeat()
        {
            DBG.i("onSendHeartbeat() called");
            _parent.SendHeartbeat();
        }

        protected override void Disconnect(bool discardRetryQueue)
        {
            // The retry queue is always discarded, whatever the caller passed.
            base.Disconnect(true);
        }

        protected override void Dispose(bool disposing)
        {
            DBG.v("override Dispose _pollTimer");
            if (_pollTimer != null)
            {
                // The poll timer is stopped and released before base disposal so no poll fires
                // into a torn-down handler.
                _pollTimer.Stop();
                _pollTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
