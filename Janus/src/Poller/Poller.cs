using System.Collections.Generic;
using System.Linq;

namespace Janus.Poller
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Poller
    {
        public const int PRIORITY_LOW = -1;
        public const int PRIORITY_HIGH = 1;

        /// <summary>
        /// One full poll cycle for items and their priorities. Each round polls every high-priority
        /// item, in the order given, then the next of the others (higher priorities first), so a high
        /// item is polled once a round and any other once a cycle. Highs A, B and lows c, d give
        /// A B c A B d.
        /// </summary>
        public static List<T> Cycle<T>(IDictionary<T, int> items)
        {
            List<T> high = items.Where(item => item.Value >= PRIORITY_HIGH).Select(item => item.Key).ToList();
            List<T> others = items.Where(item => item.Value < PRIORITY_HIGH)
                                  .OrderByDescending(item => item.Value)
                                  .Select(item => item.Key).ToList();

            List<T> cycle = new List<T>();
            if (others.Count == 0)
            {
                cycle.AddRange(high);
                return cycle;
            }
            foreach (T other in others)
            {
                cycle.AddRange(high);
                cycle.Add(other);
            }
            return cycle;
        }
    }
}
