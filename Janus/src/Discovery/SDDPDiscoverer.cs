/*
 * Finds devices over SDDP via UDP. StartDiscovery opens a UDPBroadcast to SearchAddress on port
 * 1902. The first CONNECTED status sends a SEARCH for one device type and starts a timer that
 * sends the next type's SEARCH after each poll period, cycling through the list. Datagrams that
 * start with an OK, ALIVE, IDENTIFY or OFFLINE line are parsed header by header into an
 * SDDPDevice, checked against the requested types and raised through the base class's discovery or
 * offline event. _udpLocker guards _udp across start, stop and timer callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using Janus.Comms;
using Janus.Utils;
using Janus.Timer;

namespace Janus.Discovery
{
    /// <summary>
    /// A handler for Simple Device Discovery Protocol messages
    /// </summary>
    [ComVisible(true)]
    public class SDDPDiscoverer : Discoverer<SDDPDevice>
    {
        /// <summary>
        /// Used both as the initial period and as the fallback when PollingPeriod is set to zero or
        /// less.
        /// </summary>
        public const int DEFAULT_POLL_PERIOD = 600000; // 10 minutes between SDDP search broadcasts
        /// <summary>
        /// Hides the base class's DBG with an object built from the same name.
        /// </summary>
        protected static new readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(Discoverer<SDDPDevice>).FullName);
        /// <summary>
        /// Splitting on either character turns each CRLF into an empty entry, which is skipped
        /// because it holds no ": ".
        /// </summary>
        private static readonly char[] EOLCHARS = new char[] { '\r', '\n' };
        /// <summary>
        /// Set on the first CONNECTED status, and cleared on UNINITIALISED or by StopDiscovery.
        /// </summary>
        private bool _discoveryOn;
        private Locker _udpLocker = new Locker();
        private UDPBroadcast _udp;
        /// <summary>
        /// Empty until the first start; replaced only when a new socket is opened.
        /// </summary>
        private string[] _deviceTypes = new string[] { };
        /// <summary>
        /// Index of the type that the next SEARCH uses; it wraps back to 0.
        /// </summary>
        private int _typeIndex;
        private int _pollPeriod = DEFAULT_POLL_PERIOD;
        /// <summary>
        /// A new timer is created for every search; it is null while not polling.
        /// </summary>
        private AsyncTimer _pollingTimer;

        public SDDPDiscoverer()
        {
        }

        /// <summary>
        /// Start discovery process for all devices
        /// </summary>
        public override void StartDiscovery()
        {
            StartDiscovery("*");
        }

        /// <summary>
        /// Start discovery of devices that match the specified type
        /// </summary>
        /// <param name="deviceTypes">Discover those Vendor:DeviceType.Version devices</param>
        public virtual void StartDiscovery(params string[] deviceTypes)
        {
            DBG.v("StartDiscovery");
            // Calling with no arguments means every type.
            deviceTypes = deviceTypes.Length == 0 ? new string[] { "*" } : deviceTypes;  // StartDiscovery() binds here, with none
            using (_udpLocker.Acquire())
            {
                // Compared element by element in order, so {"a","b"} after {"b","a"} counts as a
                // change and restarts discovery.
                bool same = (deviceTypes.Length == _deviceTypes.Length);
                for (int i = 0; i < deviceTypes.Length && same; i++)
                {
                    same = deviceTypes[i] == _deviceTypes[i];
                }
                if (_udp != null && !same)
                {
                    // Tears down the old socket so the new type list takes effect; the same list
                    // with an open socket does nothing.
                    StopDiscovery();
                }
                if (_udp == null)
                {
                    DBG.i("Starting SDDP discovery"); //$NON-NLS-1$
                    _deviceTypes = deviceTypes;
                    _typeIndex = 0;
                    _udp = new UDPBroadcast();
                    _udp.DataRX += _dataReceive;
                    _udp.SocketStatusChange += _onConnectionChange;
                    // No search is sent here; the first SEARCH waits for the CONNECTED status in
                    // _onConnectionChange.
                    _udp.ConnectTo(SearchAddress, 1902);
                }
            }
        }

        private void _onConnectionChange(Socket socket, Socket.J_SocketStatus status)
        {
            DBG.d("OnConnectionChange " + socket.GetHashCode() + " status: " + status);
            if (Socket.J_SocketStatus.CONNECTED == status)
            {
                if (!_discoveryOn)
                {
                    _discoveryOn = true;
                    // Sent only on the transition, so further CONNECTED events while the flag is
                    // set do not send again.
                    _search();
                }
            }
            else if (Socket.J_SocketStatus.UNINITIALISED == status)
            {
                // Here _discoveryOn is cleared only on UNINITIALISED (StopDiscovery clears it too), so other non-connected states
                // leave the poll timer running.
                _discoveryOn = false;
                _stopPollingTimer();
            }
        }

        public string SearchAddress { get; set; } = "239.255.255.250"; // where StartDiscovery searches (the SDDP group by default)

        public bool DiscoveryOn
        {
            get { return _discoveryOn; }
        }

        public int PollingPeriod
        {
            get { return _pollPeriod; }
            set
            {
                // Zero or negative values fall back to the default, so -5 becomes 600000.
                if (value <= 0)
                {
                    _pollPeriod = DEFAULT_POLL_PERIOD;
                }
                else
                {
                    _pollPeriod = value;
                }
                // While discovering, the timer restarts with the full new period from now;
                // otherwise only the value is stored.
                if (_discoveryOn)
                {
                    _stopPollingTimer();
                    _startPollingTimer();
                }
                else
                {
                    DBG.v("Timeout changed to " + _pollPeriod + " but not currently discovering");
                }
            }
        }

        /// <summary>
        /// Stop SDDP discovery
        /// </summary>
        public override void StopDiscovery()
        {
            DBG.i("Stopping SDDP discovery"); //$NON-NLS-1$
            using (_udpLocker.Acquire())
            {
                // The timer is stopped first so no further search starts, and the socket is
                // dropped under the lock.
                _stopPollingTimer();
                _discoveryOn = false;  // so a restart searches again
                if (_udp != null)
                {
                    _udp.Disconnect();
                    // Unhooking stops late datagrams or status changes from reaching this
                    // instance.
                    _udp.DataRX -= _dataReceive;
                    _udp.SocketStatusChange -= _onConnectionChange;
                    _udp = null;
                }
            }
        }

        /// <summary>
        /// Send a single SDDP SEARCH message for the next device type
        /// </summary>
        private void _search()
        {
            // Broadcast a search message
            string txt = "SEARCH " + _deviceTypes[_typeIndex] + " SDDP/1.0\r\n" +
                        "From: \"239.255.255.250:1902\"\r\n" +
                        "Tran: \r\n" +
                        "Timeout: 30\r\n";

            DBG.d("Sending SEARCH: " + txt); //$NON-NLS-1$
            var data = Encoding.ASCII.GetBytes(txt);
           // Sends one SEARCH for the current type only; the others go out on later timer ticks.
           _udp.SendData(data);
            _stopPollingTimer();
            // With three types the index goes 0, 1, 2, 0; with a single type it stays at 0.
            _typeIndex = _typeIndex >= _deviceTypes.Length - 1 ? 0 : _typeIndex + 1;
            // Restarting here measures each poll period from the latest search.
            _startPollingTimer();
        }

        private void _startPollingTimer()
        {
            DBG.v("Next SDDP discovery in " + _pollPeriod + "ms");
            _pollingTimer = new AsyncTimer("SDDPDiscoveryPollingTimer");
            _pollingTimer.Callback = _timerCalledBack;
            _pollingTimer.Start(_pollPeriod);
        }

        private void _stopPollingTimer()
        {
            if (_pollingTimer != null)
            {
                _pollingTimer.Stop();
            }
            // Cleared even when already stopped, so _startPollingTimer always starts a fresh
            // timer.
            _pollingTimer = null;
        }

        private void _timerCalledBack(AsyncTimer from)
        {
            DBG.d("Discovery timer callback " + from.GetHashCode());
            // Holding the lock keeps a search from running while StopDiscovery tears the socket
            // down.
            using (_udpLocker.Acquire())
            {
                // StopDiscovery may have run since the timer fired.
                if (_udp != null)
                {
                    _search();
                }
            }
        }

        private void _dataReceive(Socket socket, byte[] theData)
        {
            // Decoded as UTF-8, even though SEARCH messages are sent as ASCII.
            string msg = Encoding.UTF8.GetString(theData, 0, theData.Length);
            // Each start line must sit at index 0 and include its CRLF; OFFLINE leads to
            // RaiseOffline instead of RaiseDiscovery.
            bool found = msg.IndexOf("SDDP/1.0 200 OK\r\n") == 0 || msg.IndexOf("NOTIFY ALIVE SDDP/1.0\r\n") == 0 || msg.IndexOf("NOTIFY IDENTIFY SDDP/1.0\r\n") == 0;
            bool offline = msg.IndexOf("NOTIFY OFFLINE SDDP/1.0\r\n") == 0;
            if(found || offline)
            {
                DBG.d("DataReceive: " + msg);
                var device = new SDDPDevice();
                var lines = msg.Split(EOLCHARS);
                foreach(var line in lines)
                {
                    // Splits at the first ": ", so values may contain ": "; pos > 0 rules out
                    // lines with an empty key.
                    int pos = line.IndexOf(": ");
                    if (pos > 0)
                    {
                        string key = line.Substring(0, pos);
                        string value = line.Substring(pos + 2);
                        try
                        {
                            // A quoted value such as "\"a \\\"b\\\"\"" becomes a "b" in quotes
                            // after the quotes are stripped and escapes are undone.
                            if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
                            {
                                // Quoted string
                                value = value.Substring(1, value.Length - 2);
                                // Escaped quotes are undone before escaped backslashes.
                                value = value.Replace("\\\"", "\"").Replace("\\\\", "\\");
                            }
                            switch (key)
                            {
                                case "From":
                                    pos = value.IndexOf(':');
                                    if (pos < 0)
                                    {
                                        device.Ip = value;
                                    }
                                    else
                                    {
                                        device.Ip = value.Substring(0, pos);
                                    }
                                    break;
                                case "Host":
                                    device.HostName = value;
                                    break;
                                case "Max-Age":
                                    // uint.Parse throws on a bad number; the catch below logs the
                                    // line and MaxAge keeps its prior value.
                                    device.MaxAge = uint.Parse(value);
                                    break;
                                case "Type":
                                    device.ProductType = value;
                                    break;
                                case "Primary-Proxy":
                                    device.PrimaryProxy = value;
                                    break;
                                case "Proxies":
                                    device.Proxies = value;
                                    break;
                                case "Manufacturer":
                                    device.Manufacturer = value;
                                    break;
                                case "Model":
                                    device.Model = value;
                                    break;
                                case "Driver":
                                    device.Driver = value;
                                    break;
                                case "Config-URL":
                                    device.ConfigURL = value;
                                    break;
                                case "Tran":
                                    // Ignore
                                    break;
                                default:
                                    DBG.w("Unexpected field in SDDP message: " + key + ": " + value);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad line is logged and skipped; the rest of the message is still
                            // parsed.
                            DBG.w("Failed to parse SDDP line: " + line + ": " + ex);
                        }
                    }
                }
                DBG.i("Found " + device);
                bool match = false;
                // Invalid devices and unmatched types are both dropped without raising any event.
                if (!device.IsValid)
                {
                    DBG.v("Invalid SDDP message");
                }
                else
                {
                    foreach (string deviceTypesText in _deviceTypes)
                    {
                        // Matches on "*", on an exact type, or on the requested type followed by a
                        // colon anywhere in ProductType, so "vendor:amp" matches "vendor:amp:2".
                        if (deviceTypesText == "*" || deviceTypesText == device.ProductType
                            || device.ProductType.IndexOf(deviceTypesText + ":") >= 0)
                        {
                            match = true;
                            break;
                        }
                    }
                    if (!match)
                    {
                        DBG.v("Unwanted SDDP type: " + device.ProductType);
                    }
                }
                if(match)
                {
                    // found and offline cannot both be true, since each test checks a different
                    // start line at index 0.
                    if(found)
                    {
                        DBG.v("Found SDDP device: " + device);
                        RaiseDiscovery(device);
                    }
                    else
                    {
                        DBG.v("SDDP device offline: " + device);
                        RaiseOffline(device);
                    }
                }
            }
        }
    }
}
