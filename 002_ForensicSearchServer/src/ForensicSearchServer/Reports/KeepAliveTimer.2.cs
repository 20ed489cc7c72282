using Telvonex.LoggerRegistryConfig;
using ForensicSearchServer.Modules.QueryManager;
using System;
using System.Data;
using System.Threading;
using Genetec.Sdk;
using Genetec.Sdk.Queries;

namespace ForensicSearchServer.Reports
{
    /// <summary>
    /// While it exists, it sends an empty result batch every minute so the caller keeps waiting
    /// during a long database query.
    /// </summary>
    public class KeepAliveTimer : IDisposable
    {
        private const int OneMinuteIntervalMilliseconds = 60_000;
        private readonly Timer timer;
        private bool disposedValue;

        public KeepAliveTimer(SendQueryResultBatch sendQueryResultBatch)
        {
            // The first tick fires after one minute, so queries that finish sooner send no
            // keep-alive.
            timer = new Timer(KeepAliveCallback, sendQueryResultBatch, OneMinuteIntervalMilliseconds, OneMinuteIntervalMilliseconds);
        }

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
                    if (timer != null)
                    {
                        timer.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        private void KeepAliveCallback(object state)
        {
            try
            {
                Log.Debug("KeepAlive Alive");
                var sendQueryResultBatch = (SendQueryResultBatch)state;
                DataSet dataSet = new DataSet();
                // The empty DataSet carries no rows and serves only as a sign of activity.
                sendQueryResultBatch(dataSet, true, new Genetec.Sdk.Queries.QueryResultError(), (ReportQueryType)45);
            }
            catch (Exception ex)
            {
                Log.Error("KeepAliveCallback error " + ex);
            }
        }
    }
}
