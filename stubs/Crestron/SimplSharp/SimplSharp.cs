// Stand-in for the control system's SDK (Crestron.SimplSharp): the console, strings, locks, timers and
// addresses that the drivers and Janus use, handed on to .NET.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// A string passed in from the control program.
    /// </summary>
    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value)
        {
            _value = value ?? "";
        }

        public static implicit operator SimplSharpString(string value)
        {
            return new SimplSharpString(value);
        }

        public static implicit operator string(SimplSharpString value)
        {
            return value == null ? null : value._value;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    /// <summary>
    /// Re-entrant lock.
    /// </summary>
    public class CCriticalSection : IDisposable
    {
        private readonly object _sync = new object();

        public void Enter()
        {
            Monitor.Enter(_sync);
        }

        public bool TryEnter()
        {
            return Monitor.TryEnter(_sync);
        }

        public void Leave()
        {
            Monitor.Exit(_sync);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The control system's console: standard output here.
    /// </summary>
    public static class CrestronConsole
    {
        private static readonly object _sync = new object();

        public static void PrintLine(string format, params object[] args)
        {
            lock (_sync)
            {
                Console.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
            }
        }

        public static void Print(string text)
        {
            lock (_sync)
            {
                Console.Write(text);
            }
        }
    }

    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>
    /// One-shot or repeating timer on System.Threading.Timer; callbacks run on pool threads.
    /// </summary>
    public class CTimer : IDisposable
    {
        private readonly CTimerCallbackFunction _callback;
        private readonly object _userSpecific;
        private readonly System.Threading.Timer _timer;

        public CTimer(CTimerCallbackFunction callback, object userSpecific, long dueTime)
            : this(callback, userSpecific, dueTime, Timeout.Infinite)
        {
        }

        public CTimer(CTimerCallbackFunction callback, object userSpecific, long dueTime, long repeatPeriod)
        {
            _callback = callback;
            _userSpecific = userSpecific;
            _timer = new System.Threading.Timer(_fire, null, dueTime, repeatPeriod);
        }

        public bool Disposed { get; private set; }

        public void Reset(long dueTime)
        {
            Reset(dueTime, Timeout.Infinite);
        }

        public void Reset(long dueTime, long repeatPeriod)
        {
            if (!Disposed)
            {
                _timer.Change(dueTime, repeatPeriod);
            }
        }

        public void Stop()
        {
            if (!Disposed)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            Disposed = true;
            _timer.Dispose();
        }

        private void _fire(object state)
        {
            if (!Disposed && _callback != null)
            {
                _callback(_userSpecific);
            }
        }
    }

    public class IPAddress
    {
        private readonly System.Net.IPAddress _address;

        public IPAddress(string address)
        {
            _address = System.Net.IPAddress.Parse(address);
        }

        public static IPAddress Parse(string address)
        {
            return new IPAddress(address);
        }

        public override string ToString()
        {
            return _address.ToString();
        }
    }
}
