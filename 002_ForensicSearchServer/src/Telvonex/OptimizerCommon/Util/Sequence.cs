using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Values in time order, starting at a given time.
    /// </summary>
    internal class Sequence<T>
    {
        private readonly SortedList<DateTime, T> items = new SortedList<DateTime, T>();

        public Sequence(DateTime startTime)
        {
            StartTime = startTime;
        }

        public DateTime StartTime { get; }

        public void Add(DateTime time, T item)
        {
            items[time] = item;
        }

        public IEnumerable<T> GetEnumerable() => items.Values;

        /// <summary>
        /// The first value at or after time less the tolerance; the last value when all are earlier.
        /// </summary>
        public T GetFirstOrDefaultFromTime(DateTime time, TimeSpan tolerance)
        {
            return items.Where(i => i.Key >= time - tolerance).Select(i => i.Value)
                .DefaultIfEmpty(items.Values.LastOrDefault()).First();
        }
    }
}
