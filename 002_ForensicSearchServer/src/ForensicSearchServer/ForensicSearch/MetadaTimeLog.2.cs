using Telvonex.LoggerRegistryConfig;
using System.Diagnostics;
using System.Threading;

namespace ForensicSearchServer.ForensicSearch
{
    /// <summary>
    /// Totals time and object counts between Start and Stop calls and logs them every 15 minutes
    /// from a timer thread.
    /// </summary>
    public class MetadaTimeLog
    {

        private readonly Stopwatch stopwatch = new Stopwatch();
        private readonly string logPrefix;
        private ulong timeSpent;
        private ulong timeSpentMS;
        private ulong objectCounter;
        private Timer logTimer;
        private int logFrequenzyMinutes = 15;

        public MetadaTimeLog(string id, string logid)
        {
            logTimer = new Timer(LogDataCallback, null,
            logFrequenzyMinutes * 60 * 1000,
            logFrequenzyMinutes * 60 * 1000);

            logPrefix = id + " " + logid;
        }

        public void Start()
        {
            stopwatch.Start();
        }
        public void Stop()
        {
            stopwatch.Stop();
            ulong ticks = (ulong)stopwatch.ElapsedTicks;
            // Ticks are turned into microseconds; at a frequency of 10,000,000, 25,000 ticks give
            // 2,500 µs.
            ulong microseconds = ticks * 1000000/ (ulong)Stopwatch.Frequency;
            objectCounter++;
            timeSpent = timeSpent + microseconds;
            // timeSpentMS is summed but never logged or reset.
            timeSpentMS = timeSpentMS + (ulong)stopwatch.ElapsedMilliseconds;
            stopwatch.Reset();
        }

        private void LogDataCallback(object state)
        {
            double seconds = timeSpent / 1000000.0;
            Log.Debug("Time spent in " + logPrefix + " " + seconds.ToString("N3") + " (seconds)" + $"during last {logFrequenzyMinutes} minutes no objects {objectCounter}");
            // Counters are reset from the timer thread without locking, so a Stop running at the
            // same moment may be lost.
            timeSpent = 0;
            objectCounter = 0;
        }
    }
}
