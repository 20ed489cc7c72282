/*
 * Splits a sequence into consecutive chunks of at most partitionSize items, with the last chunk
 * holding the remainder.
 */
using System.Collections.Generic;
using System.Linq;

namespace ForensicSearchServer.Reports
{
    public static class Utilities
    {
        public static IList<IEnumerable<T>> Partition<T>(this IEnumerable<T> items, int partitionSize)
        {
            int i = 0;
            // With size 3, indexes 0–5 give keys 0,0,0,1,1,1; a size of zero throws
            // DivideByZeroException.
            return items.GroupBy(x => i++ / partitionSize).ToArray();
        }
    }
}
