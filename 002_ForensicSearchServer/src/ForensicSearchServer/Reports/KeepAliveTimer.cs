/*
 * Sends an empty result batch through the query manager's delegate once a minute for as long as
 * the object lives. The delegate travels as the timer's state object and is cast back in the
 * callback. Dispose stops the timer.
 */
namespace ForensicSearchServer.Reports
{
    using System;
    using System.Data;
    using Telvonex.LoggerRegistryConfig;
    using ForensicSearchServer.Modules;
    using Genetec.Sdk;
    using Genetec.Sdk.Queries;

    /// <summary>
    /// KeepAlive Timer.
    /// </summary>
    public class KeepAliveTimer : IDisposable
    {
        // Constant representing the interval of one minute in milliseconds.
        private const int OneMinuteIntervalMilliseconds = 60000;
        private readonly System.Threading.Timer timer;
        private bool disposedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeepAliveTimer"/> class.
        /// </summary>
        /// <param name="sendQueryResultBatch">Send query result Batch.</param>
        public KeepAliveTimer(QueryManager.SendQueryResultBatch sendQueryResultBatch)
        {
            // Due time and period are both 60,000 ms, so the first batch goes out one minute after
            // construction and then one every minute.
            this.timer = new System.Threading.Timer(this.KeepAliveCallback, sendQueryResultBatch, OneMinuteIntervalMilliseconds, OneMinuteIntervalMilliseconds);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">bool.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                // The timer is disposed only on an explicit Dispose, which stops further
                // callbacks.
                if (disposing && this.timer != null)
                {
                    this.timer.Dispose();
                }

                this.disposedValue = true;
            }
        }

        private void KeepAliveCallback(object state)
        {
            try
            {
                Log.Debug("KeepAlive Alive", new object[] { });

                var sendQueryResultBatch = (QueryManager.SendQueryResultBatch)state;

                DataSet dt = new DataSet();
                // Each tick sends a new empty DataSet, true, a new QueryResultError and the custom
                // report query type.
                sendQueryResultBatch(dt, true, new QueryResultError(), ReportQueryType.QueryCustomReport);
            }
            catch (Exception ex)
            {
                // The callback runs on a thread-pool thread, so every exception is caught and
                // logged here and never leaves the callback.
                Log.Error("KeepAliveCallback error " + ex.ToString(), new object[] { });
            }
        }
    }
}
