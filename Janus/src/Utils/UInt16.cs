using Janus.Debug;

namespace Janus.Utils
{
    internal class UInt16
    {
        /// <summary>
        /// Parsed as long first, so any text Long.ParseOrNull rejects, or a number outside 0 to
        /// 65535, gives null.
        /// </summary>
        public static ushort? ParseOrNull(string value)
        {
            long? result = Long.ParseOrNull(value);
            if (result == null || result < ushort.MinValue || result > ushort.MaxValue) return null;
            return (ushort)result;
        }
    }
}
