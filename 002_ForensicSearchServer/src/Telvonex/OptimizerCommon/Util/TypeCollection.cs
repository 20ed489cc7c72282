using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Sums the likelihood seen for each value; the value with the largest sum is the best guess.
    /// </summary>
    internal class TypeCollection<T> : IEnumerable<T>
    {
        private readonly Dictionary<T, double> likelihoods = new Dictionary<T, double>();

        public void Add(T value, double likelihood)
        {
            likelihoods.TryGetValue(value, out double sum);
            likelihoods[value] = sum + likelihood;
        }

        public T GetBestGuess()
        {
            return likelihoods.Count == 0 ? default : likelihoods.OrderByDescending(l => l.Value).First().Key;
        }

        public IEnumerator<T> GetEnumerator() => likelihoods.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
