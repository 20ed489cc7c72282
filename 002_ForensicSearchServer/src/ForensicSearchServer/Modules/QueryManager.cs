/*
 * Receives report queries, keeps only the entity GUIDs that are configured cameras, and hands the
 * query to the forensic or license-plate processor according to its custom report id. Each
 * processor gets a callback that checks whether this query was cancelled and another that forwards
 * each result batch to the engine's ReportManager. The query is then closed with
 * SendQueryCompleted: successful after processing or when nothing matched, failed with an error
 * type when an exception escapes. A cancellation writes a short-lived cache key and tells both
 * processors to cancel their current search.
 */
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using ForensicSearchCommon;
using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Models;
using ForensicSearchServer.Reports;
using Genetec.Sdk;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workflows;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace ForensicSearchServer.Modules
{
    public class QueryManager : IDisposable
    {
        public delegate void SendQueryResultBatch(DataSet resultDataSet, bool succeeded, QueryResultError queryResultError, ReportQueryType queryType);
        private readonly Engine engine;
        private readonly Guid mpluginGuid;
        /// <summary>
        /// Holds keys for cancelled queries, each expiring two minutes after its cancel. The
        /// cancellation check passed to the processors reads this cache.
        /// </summary>
        private readonly MemoryCache canceledQueryCache;

        private readonly ForensicSearchReportProcessor forensicSearchReportProcessor;
        private readonly LicensePlateSearchReportProcessor licensePlateSearchReportProcessor;

        public QueryManager(IEngine engine, Guid pluginGuid, IDbManager dbManager)
        {
            // Casts to the concrete Engine, so an IEngine of any other type throws
            // InvalidCastException here.
            this.engine = (Engine)engine;
            mpluginGuid = pluginGuid;
            canceledQueryCache = new MemoryCache("CanceledQueryCache");
            forensicSearchReportProcessor = new ForensicSearchReportProcessor(dbManager, engine);
            licensePlateSearchReportProcessor = new LicensePlateSearchReportProcessor(dbManager, engine);
        }

        public async Task OnQueryReceivedAsync(ReportQueryReceivedEventArgs args, PluginConfig pluginConfig)
        {
            try
            {
                // A query that is not a CustomQuery, or that names no entities, goes straight to a
                // successful SendQueryCompleted with no results.
                if (args.Query is CustomQuery customQuery && customQuery.QueryEntities.Count > 0)
                {
                    List<Guid> selectedCameras = new List<Guid>();
                    foreach (Guid entity in customQuery.QueryEntities)
                    {
                        // Entities outside the plugin's configured camera list are dropped. If
                        // none remain, no processor runs and the query still completes as
                        // successful.
                        if (pluginConfig.CameraList.Contains(entity))
                        {
                            selectedCameras.Add(entity);
                        }
                    }

                    if (selectedCameras.Count > 0)
                    {
                        // The custom report id picks the processor, and an id that matches neither
                        // only logs a debug line. The tracked camera count is the count of all
                        // query entities, taken before filtering.
                        if (customQuery.CustomReportId == Globals.ForensicSearchReportGuid)
                        {
                            TrackerFactory.Instance.TrackEvent("Report Search", "NumberOfCameras", customQuery.QueryEntities.Count);
                            // The lambdas capture args, so the cancellation check and every
                            // SendQueryResult use this request's message id, query id and query
                            // source.
                            await forensicSearchReportProcessor.ProcessForensicSearchReportCustomQueryAsync(selectedCameras, customQuery, () => canceledQueryCache.Contains(GetMemoryCacheKeyFor(args.MessageId, args.Query.QueryId)), (resultDataSet, succeeded, queryResultError, queryType) => engine.ReportManager.SendQueryResult(args.MessageId, new ReportQueryResults { QuerySource = args.QuerySource, Results = resultDataSet, ReportQueryType = queryType, Succeeded = succeeded, ResultSource = mpluginGuid, Error = queryResultError }));
                        }
                        else if (customQuery.CustomReportId == Globals.LicensePlateSearchReportGuid)
                        {
                            TrackerFactory.Instance.TrackEvent("License Plate Report Search", "NumberOfCameras", customQuery.QueryEntities.Count);
                            await licensePlateSearchReportProcessor.ProcessLicencePlateSearchReportCustomQueryAsync(selectedCameras, customQuery, () => canceledQueryCache.Contains(GetMemoryCacheKeyFor(args.MessageId, args.Query.QueryId)), (resultDataSet, succeeded, queryResultError, queryType) => engine.ReportManager.SendQueryResult(args.MessageId, new ReportQueryResults { QuerySource = args.QuerySource, Results = resultDataSet, ReportQueryType = queryType, Succeeded = succeeded, ResultSource = mpluginGuid, Error = queryResultError }));
                        }
                        else
                        {
                            Log.Debug("No active cameras selected");
                        }
                    }
                }

                Log.Debug("SendQueryCompleted");
                engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, mpluginGuid, true, ReportError.NoError, null);
            }
            catch (Exception ex)
            {
                Log.Debug("OnQueryReceived exception " + ex);
                ReportError reportErrorType = ReportError.UknownError;
                // Only a SqlException with this exact HResult is reported as ConnectionFailure.
                // Any other exception maps to UknownError, and its message travels with the
                // failure.
                if (ex is SqlException && ex.HResult == -2146232060)
                {
                    reportErrorType = ReportError.ConnectionFailure;
                }

                engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, mpluginGuid, false, reportErrorType, ex.Message);
            }
        }

        /// <summary>
        /// Marks the query as cancelled for two minutes, then tells both processors to cancel,
        /// whichever report the query belongs to. A repeated cancel of the same query keeps the
        /// first entry and its expiry, because MemoryCache.Add does not overwrite an existing key.
        /// </summary>
        public void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(2) };
            canceledQueryCache.Add(GetMemoryCacheKeyFor(args.MessageId, args.QueryId), string.Empty, cacheItemPolicy);
            forensicSearchReportProcessor.CancelSearch();
            licensePlateSearchReportProcessor.CancelSearch();
        }

        #region IDisposable Support
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposedValue turns a second Dispose into a no-op. The cache and both processors are
        /// released only on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (canceledQueryCache != null)
                    {
                        canceledQueryCache.Dispose();
                    }

                    if (forensicSearchReportProcessor != null)
                    {
                        forensicSearchReportProcessor.Dispose();
                    }

                    if (licensePlateSearchReportProcessor != null)
                    {
                        licensePlateSearchReportProcessor.Dispose();
                    }
                }

                disposedValue = true;
            }
        }
        #endregion

        /// <summary>
        /// The key has the form "queryId messageId", so a cancel matches a received query only when
        /// both ids agree.
        /// </summary>
        private string GetMemoryCacheKeyFor(int messageId, Guid queryId)
        {
            return string.Format("{0} {1}", queryId, messageId);
        }
    }
}
