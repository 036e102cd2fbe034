// Example host: does the control system's part for the receiver driver, the extension driver and the
// discovery library, then runs each typed line as a call on the driver (or its protocol).
//   avr ADDRESS        the receiver driver, with one extra zone
//   extension ADDRESS  the extension driver, with its UI definition beside it
//   discover ADDRESS   SDDP discovery (Discover.cs)
// A line is a method name and its arguments, "quoted" where they hold spaces; the last string argument
// takes the rest of the line. "quit" or the end of the input stops.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Crestron.SimplSharp;
using Janus.Crestron.JBL.MA_Series_Extention;

namespace Host
{
    internal static class Program
    {
        internal static int Main(string[] args)
        {
            // Any argument count other than two, or an unknown mode, falls through to the usage
            // message and exit code 1.
            string mode = args.Length == 2 ? args[0] : "";
            switch (mode)
            {
                case "avr":
                    RunAvr(args[1]);
                    return 0;
                case "extension":
                    RunExtension(args[1]);
                    return 0;
                case "discover":
                    Discover.Run(args[1]);
                    return 0;
            }
            Console.WriteLine("Usage: Host avr|extension|discover ADDRESS");
            return 1;
        }

        private static void RunAvr(string address)
        {
            var driver = ABasicAVReceiver.Create<AVReceiver_JBL_MA510_IP.AVReceiver_JBL_MA510_IP>(address, 50000);
            AAVReceiverProtocol protocol = driver.ReceiverProtocol;
            protocol.StateChanged += (state, value) => Console.WriteLine("Event: " + state + " = " + value);
            var zone = new AAvrZone { Name = "Zone2" };
            zone.VolumeChanged += z => Console.WriteLine("Event: " + z.Name + " volume = " + z.VolumePercent + "%");
            // Initialize runs before Connect, so the zone data is already set on the protocol when
            // the driver connects.
            protocol.Initialize(new AvrZoneData { AvrZone = { zone } });
            driver.Connect();
            // The protocol is listed first, so a method name found on both the protocol and the
            // driver runs on the protocol.
            RunLines(protocol, driver);
            protocol.Dispose();
        }

        private static void RunExtension(string address)
        {
            var driver = new Extention_JBL_MA_Series_IP();
            driver.Committed += (sender, e) => Console.WriteLine("Commit: " + e);
            driver.Initialize(IPAddress.Parse(address), 50000);
            RunLines(driver);
            driver.Dispose();
        }

        private static void RunLines(params object[] targets)
        {
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // A quoted run becomes one word without its quotes, and any other run of non-space
                // characters is one word. For example, `set "Living Room" 5` gives set, Living
                // Room and 5.
                string[] words = Regex.Matches(line, "\"([^\"]*)\"|\\S+").Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
                if (words.Length > 0)
                {
                    try
                    {
                        Console.WriteLine(Call(targets, words[0], words.Skip(1).ToArray()));
                    }
                    catch (TargetInvocationException e)
                    {
                        // An exception thrown by the invoked method arrives wrapped, so only its
                        // inner message is printed and the loop goes on.
                        Console.WriteLine("Error: " + e.InnerException.Message);
                    }
                }
            }
        }

        private static string Call(object[] targets, string name, string[] args)
        {
            foreach (object target in targets)
            {
                // Overloads are tried in the order reflection lists them, and the first whose
                // parameters accept the words wins. Open generic methods are skipped because they
                // cannot be invoked without type arguments.
                foreach (MethodInfo method in target.GetType().GetMethods().Where(m => m.Name == name && !m.ContainsGenericParameters))
                {
                    object[] values = Arguments(method.GetParameters(), args);
                    if (values != null)
                    {
                        object result = method.Invoke(target, values);
                        // A collection other than a string prints as its items joined with commas.
                        // For example, a list holding 1 and 2 prints "1, 2".
                        if (result is System.Collections.IEnumerable && !(result is string))
                        {
                            result = string.Join(", ", ((System.Collections.IEnumerable)result).Cast<object>());
                        }
                        // A void method prints just its name; any other prints "name -> result".
                        return name + (method.ReturnType == typeof(void) ? "" : " -> " + result);
                    }
                }
            }
            return "No call " + name + " taking " + args.Length + " argument(s)";
        }

        /// <summary>
        /// The words as the parameters' types, or null when they don't fit.
        /// </summary>
        private static object[] Arguments(ParameterInfo[] parameters, string[] args)
        {
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                bool last = i == parameters.Length - 1;
                // The words from position i on, joined by single spaces, so quotes and repeated
                // spaces from the input are not kept.
                string rest = string.Join(" ", args.Skip(i));
                // A trailing string[] takes all remaining words, even none, so it is checked
                // before the count check below.
                if (last && type == typeof(string[]))
                {
                    values[i] = args.Skip(i).ToArray();
                    return values;
                }
                if (i >= args.Length)
                {
                    return null;
                }
                // A trailing string or SimplSharpString takes the rest of the line. With words 5 b
                // c for (int, string), the int gets 5 and the string gets "b c".
                if (last && (type == typeof(string) || type == typeof(SimplSharpString)))
                {
                    values[i] = type == typeof(string) ? (object)rest : new SimplSharpString(rest);
                    return values;
                }
                try
                {
                    // Enums parse by name, ignoring case, and other types go through
                    // Convert.ChangeType. Any failure rejects this overload so the caller can try
                    // the next one.
                    values[i] = type.IsEnum ? Enum.Parse(type, args[i], true) : Convert.ChangeType(args[i], type);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // Reached only when no trailing string took the rest. Extra words reject the overload,
            // so two words for a single int parameter give null, and zero parameters with zero
            // words give an empty array.
            return args.Length == parameters.Length ? values : null;
        }
    }
}
