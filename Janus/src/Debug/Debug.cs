/*
 * Prints leveled, named log lines to the control system console and lets console commands change
 * which lines appear. Every logger shares one global level and one table of name-prefix levels,
 * both guarded by one lock. Each print looks up the longest prefix matching the logger's name,
 * falls back to the global level, and prints only if the message level is at or above that limit.
 * ConsoleCommand writes the table and the global level, so a change applies to the next print of
 * every logger.
 */
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Janus.Debug
{
    /// <summary>
    /// Named logger printing to the control system's console. A line is printed when its level is at
    /// or above the logger's level: the level set for a name that the logger's name starts with, else
    /// the global level. "debug ..." console commands change both.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Debug
    {
        /// <summary>
        /// Order matters: levels are compared with &gt;=, so a logger at WARNING prints WARNING and
        /// ERROR only, and OFF, being last, suppresses every message level.
        /// </summary>
        public enum Level
        {
            VERBOSE,
            DEBUG,
            INFO,
            WARNING,
            ERROR,
            OFF
        }

        /// <summary>
        /// Guards both _levels and _globalLevel, which every logger reads on each print and
        /// ConsoleCommand writes.
        /// </summary>
        private static readonly object _levelsLock = new object();
        private static readonly Dictionary<string, Level> _levels = new Dictionary<string, Level>();
        /// <summary>
        /// Used by loggers that no prefix in _levels matches; starting at INFO hides VERBOSE and
        /// DEBUG lines until a command lowers it.
        /// </summary>
        private static Level _globalLevel = Level.INFO;

        /// <summary>
        /// Shared logger for code without a name of its own.
        /// </summary>
        public static readonly Debug DBG = new Debug("Janus");

        private readonly string _name;

        public Debug(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Logger named after the owner's type.
        /// </summary>
        public Debug(object owner, bool enable)
            : this(owner.GetType().FullName)
        {
        }

        public string Name
        {
            get { return _name; }
        }

        #region levels
        public void v(string msg, string tag = null)
        {
            _print(Level.VERBOSE, msg, tag);
        }

        public void d(string msg, string tag = null)
        {
            _print(Level.DEBUG, msg, tag);
        }

        public void i(string msg, string tag = null)
        {
            _print(Level.INFO, msg, tag);
        }

        public void w(string msg, string tag = null)
        {
            _print(Level.WARNING, msg, tag);
        }

        public void e(string msg, string tag = null)
        {
            _print(Level.ERROR, msg, tag);
        }

        public void dbin(string msg, byte[] data, string tag = null)
        {
            // Checked before _hex so the array is not formatted when the line would be dropped;
            // _print checks the level again.
            if (_enabled(Level.DEBUG))
            {
                _print(Level.DEBUG, msg + _hex(data), tag);
            }
        }

        public void vbin(string msg, byte[] data, string tag = null)
        {
            if (_enabled(Level.VERBOSE))
            {
                _print(Level.VERBOSE, msg + _hex(data), tag);
            }
        }
        #endregion

        /// <summary>
        /// Shows control characters and bytes above 126 as \xNN, so protocol frames print readably.
        /// </summary>
        public string SafeString(string value)
        {
            if (value == null)
            {
                return "null";
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // Keeps only printable ASCII, space to tilde, so "OK\r\n" becomes "OK\x0D\x0A"; a
                // char above 0xFF prints with four hex digits, because X2 is only a minimum width.
                if (c < 0x20 || c > 0x7E)
                {
                    sb.AppendFormat("\\x{0:X2}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static void LogException(Exception e)
        {
            // The exception's ToString adds its type, message and stack trace, printed at ERROR by
            // the shared logger.
            DBG.e("Exception: " + e);
        }

        /// <summary>
        /// debug                 - shows the levels
        /// debug on | off        - everything from verbose | nothing
        /// debug LEVEL           - global level (verbose, debug, info, warning, error, off)
        /// debug NAME LEVEL      - level for loggers whose name starts with NAME
        /// </summary>
        public static void ConsoleCommand(string[] args)
        {
            // Drops the first element of args and every empty string, so repeated spaces do not
            // change the word count.
            string[] words = args.Skip(1).Where(a => a.Length > 0).ToArray();
            Level level;
            lock (_levelsLock)
            {
                if (words.Length == 1 && _parseLevel(words[0], out level))
                {
                    _globalLevel = level;
                    // Clearing the per-name levels makes the new global level apply to every
                    // logger; "debug off" silences even names set earlier.
                    _levels.Clear();
                    CrestronConsole.PrintLine("Debug level set to {0}", level);
                }
                else if (words.Length == 2 && _parseLevel(words[1], out level))
                {
                    // Overwrites an earlier level for the same name; since the name is a prefix,
                    // "debug Janus.ExtensionUI v" also covers Janus.ExtensionUI.EUIDefinition.
                    _levels[words[0]] = level;
                    CrestronConsole.PrintLine("Debug level for {0} set to {1}", words[0], level);
                }
                else
                {
                    // A bare "debug" only lists the levels; unparsable words also get the usage
                    // line.
                    if (words.Length > 0)
                    {
                        CrestronConsole.PrintLine("Usage: debug [on|off|verbose|debug|info|warning|error] | debug NAME LEVEL");
                    }
                    CrestronConsole.PrintLine("Debug level is {0}", _globalLevel);
                    foreach (var pair in _levels)
                    {
                        CrestronConsole.PrintLine("Debug level for {0} is {1}", pair.Key, pair.Value);
                    }
                }
            }
        }

        private static bool _parseLevel(string text, out Level level)
        {
            // Matching ignores case, and "on" is an alias for VERBOSE.
            switch (text.ToLower())
            {
                case "on":
                case "v":
                case "verbose":
                    level = Level.VERBOSE;
                    return true;
                case "d":
                case "debug":
                    level = Level.DEBUG;
                    return true;
                case "i":
                case "info":
                    level = Level.INFO;
                    return true;
                case "w":
                case "warning":
                    level = Level.WARNING;
                    return true;
                case "e":
                case "error":
                    level = Level.ERROR;
                    return true;
                case "off":
                    level = Level.OFF;
                    return true;
            }
            level = Level.OFF;
            return false;
        }

        private bool _enabled(Level level)
        {
            lock (_levelsLock)
            {
                Level limit = _globalLevel;
                // Starting at -1 lets any matching key, even an empty one, replace the global
                // level.
                int matched = -1;
                foreach (var pair in _levels)
                {
                    // The longest matching name wins.
                    if (_name.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase) && pair.Key.Length > matched)
                    {
                        limit = pair.Value;
                        matched = pair.Key.Length;
                    }
                }
                // With {"Janus": ERROR, "Janus.ExtensionUI": VERBOSE}, logger
                // "Janus.ExtensionUI.EUIDefinition" matches both, the 17-character key wins and a
                // DEBUG line prints; logger "Janus" gets ERROR and drops it.
                return level >= limit;
            }
        }

        private void _print(Level level, string msg, string tag)
        {
            if (_enabled(level))
            {
                // Line is the level's first letter, the bracketed name and the optional tag:
                // w("lost", "tcp") on DBG prints "W [Janus] tcp: lost".
                CrestronConsole.PrintLine("{0} [{1}]{2} {3}", level.ToString()[0], _name, tag == null ? "" : " " + tag + ":", msg);
            }
        }

        private static string _hex(byte[] data)
        {
            // BitConverter joins bytes with dashes, turned into spaces: {0x01, 0xAB} gives "01
            // AB", appended to msg with no separator.
            return data == null ? "null" : BitConverter.ToString(data).Replace('-', ' ');
        }
    }
}
