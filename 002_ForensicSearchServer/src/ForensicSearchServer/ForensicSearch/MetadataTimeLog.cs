/*
 * Accumulates the total duration and the count of repeated Start/Stop measurements. Every 15
 * minutes a timer logs the total in seconds along with the count, then resets both. Each Stop must
 * follow a Start, because Stop counts one object and resets the stopwatch.
 */
using Telvonex.LoggerRegistryConfig;
using System;
using System.Diagnostics;
using System.Threading;

namespace ForensicSearchServer.ForensicSearch
{
    public class MetadataTimeLog : IDisposable
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private readonly string logPrefix;
        private ulong timeSpent = 0;
        private ulong timeSpentMS = 0;
        private ulong objectCounter = 0;
        private readonly int logFrequencyMinutes = 15;
        private Timer logTimer;

        public MetadataTimeLog(string id, string logid)
        {
            // The first run and the period are both 15 minutes, which is 900000 milliseconds.
            logTimer = new Timer(LogDataCallback, null, logFrequencyMinutes * 60 * 1000, logFrequencyMinutes * 60 * 1000);
            logPrefix = id + " " + logid;
        }

        public void Start()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            stopwatch.Stop();
            var ticks = stopwatch.ElapsedTicks;
            // Converts ticks to microseconds using the stopwatch frequency. For example, 25000
            // ticks at a frequency of 10000000 gives 2500 microseconds.
            var microseconds = ticks * 1000000 / Stopwatch.Frequency;
            objectCounter++;
            timeSpent += (ulong)microseconds;
            timeSpentMS += (ulong)stopwatch.ElapsedMilliseconds;
            stopwatch.Reset();
        }
        #region IDisposable Support
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (logTimer != null)
                    {
                        logTimer.Dispose();
                    }
                }

                disposedValue = true;
            }
        }
        #endregion

        private void LogDataCallback(Object state)
        {
            // The microsecond total is divided by one million and shown with three decimals, so
            // 2500000 is logged as 2.5 seconds.
            Log.Debug("Time spent in " + logPrefix + " " + (timeSpent / 1000000.0).ToString("N3") + " (seconds)" + string.Format("during last {0} minutes no objects {1}", logFrequencyMinutes, objectCounter));
            timeSpent = 0;
            objectCounter = 0;
        }
    }
}
