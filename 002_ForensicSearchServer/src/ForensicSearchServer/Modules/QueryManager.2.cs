using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using ForensicSearchCommon.Communication;
using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Models;
using ForensicSearchServer.Reports;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace ForensicSearchServer.Modules
{
    public class QueryManager
    {
        private readonly Engine engine;
        private readonly Guid mpluginGuid;
        private readonly MemoryCache canceledQueryCache;
        private readonly ForensicSearchReportProcessor forensicSearchReportProcessor;

        public delegate void SendQueryResultBatch(DataSet resultDataSet, bool succeeded, QueryResultError queryResultError, ReportQueryType queryType);

        public QueryManager(IEngine engine, Guid pluginGuid, IDbManager dbManager)
        {
            this.engine = (Engine)engine;
            mpluginGuid = pluginGuid;
            // Remembers cancelled queries by message and query id; each entry expires after two
            // minutes so the cache does not grow.
            canceledQueryCache = new MemoryCache("CanceledQueryCache");
            forensicSearchReportProcessor = new ForensicSearchReportProcessor(dbManager, engine);
        }

        public async Task OnQueryReceivedAsync(Genetec.Sdk.EventsArgs.ReportQueryReceivedEventArgs args, ForensicSearchCommon.PluginConfig pluginConfig)
        {
            try
            {
                CustomQuery query = args.Query as CustomQuery;
                // Only the forensic search report with at least one camera is handled; any other
                // query is just marked completed.
                if (query?.CustomReportId == ForensicSearchCommon.Globals.ForensicSearchReportGuid && query?.QueryEntities.Count > 0)
                {
                    TrackerFactory.Instance.TrackEvent("Report Search", "NumberOfCameras", query.QueryEntities.Count);

                    var cameraList = new List<Guid>();
                    foreach (Guid camera in query.QueryEntities)
                    {
                        // Cameras not configured for the plugin are dropped silently.
                        if (pluginConfig.CameraList.Contains(camera))
                        {
                            cameraList.Add(camera);
                        }
                    }
                    if (cameraList.Count > 0)
                    {
                        await forensicSearchReportProcessor.ProcessForensicSearchReportCustomQueryAsync(
                        cameraList, query, () => canceledQueryCache.Contains(GetMemoryCacheKeyFor(args.MessageId, args.Query.QueryId)), (resultDataSet, succeeded, queryResultError, queryType) =>
                            {
                                engine.ReportManager.SendQueryResult(args.MessageId, new ReportQueryResults
                                {
                                    QuerySource = args.QuerySource,
                                    Results = resultDataSet,
                                    ReportQueryType = queryType,
                                    Succeeded = true,
                                    ResultSource = mpluginGuid,
                                    Error = queryResultError,
                                });
                            });
                    }
                    else
                    {
                        Log.Debug("No active cameras selected");
                    }
                }

                Log.Debug("SendQueryCompleted");
                engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, mpluginGuid, true);
            }
            catch (Exception ex)
            {
                Log.Debug("OnQueryReceived exception " + ex);

                ReportError error = ReportError.ReportGeneric;
                // This HResult identifies a SqlException, which is reported as a database read
                // failure; other errors map to a generic report error.
                if (ex is SqlException && ex.HResult == -2146232060)
                {
                    error = ReportError.ReadResultsFromGcdbFailed;
                }

                engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, mpluginGuid, false, error, ex.Message);
            }
        }

        public void OnQueryCancelled(Genetec.Sdk.ReportQueryCancelledEventArgs args)
        {
            CacheItemPolicy policy = new CacheItemPolicy()
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(2),
            };
            canceledQueryCache.Add(GetMemoryCacheKeyFor(args.MessageId, args.QueryId), string.Empty, policy);

            // Cancels the shared running search as well, not only the one matching this query id.
            forensicSearchReportProcessor.CancelSearsh();
        }

        private string GetMemoryCacheKeyFor(int messageId, Guid queryId)
        {
            return string.Format("{0} {1}", queryId, messageId);
        }
    }
}
