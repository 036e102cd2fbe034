/*
 * Turns int, long and bool text into nullable values with the framework TryParse, giving null
 * instead of an exception when the text does not parse, including for a null string.
 */
namespace Janus.Utils
{
    internal class Int
    {
        public static int? ParseOrNull(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : (int?)null;
        }
    }

    internal class Long
    {
        public static long? ParseOrNull(string value)
        {
            long result;
            return long.TryParse(value, out result) ? result : (long?)null;
        }
    }

    internal class Boolean
    {
        public static bool? ParseOrNull(string value)
        {
            bool result;
            return bool.TryParse(value, out result) ? result : (bool?)null;
        }
    }
}
