using Janus.Debug;

namespace Janus.Utils
{
    internal class UInt16
    {
        /// <summary>
        /// Parsed as long first, so any text Long.ParseOrNull rejects gives null.
        /// </summary>
        public static ushort? ParseOrNull(string value)
        {
            long? result = Long.ParseOrNull(value);
            if (result == null) return null;
            return (ushort)result;
        }
    }
}
