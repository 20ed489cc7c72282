/*
 * Sends report rows to a query callback, either as one batch without images or as one batch per
 * chunk with snapshot images attached. Callers supply the column setup and row builder, so the
 * table shape comes from them. Each batch is a new DataSet holding a single DataTable.
 */
using Telvonex.LoggerRegistryConfig;
using ForensicSearchCommon.Models;
using ForensicSearchServer.ForensicSearch;
using static ForensicSearchServer.Modules.QueryManager;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ForensicSearchServer.Reports
{
    public static class ReportProcessorUtils
    {
        /// <summary>
        /// All rows go into one table and one callback call at the end.
        /// </summary>
        public static void SendResultsWithoutImages<T>(
            IEnumerable<T> objects,
            Func<bool> isQueryCancelled,
            SendQueryResultBatch sendQueryResultBatch,
            Action<DataTable> addColumns,
            Func<DataTable, T, DataRow> createRow)
        {
            var batch = new DataSet();
            var dataTable = new DataTable();
            batch.Tables.Add(dataTable);
            addColumns(dataTable);

            foreach (var item in objects)
            {
                // Returning here drops the rows built so far, so a cancelled query sends nothing
                // at all.
                if (isQueryCancelled())
                {
                    Log.Debug("Query cancelled objects SendResultsWithoutImages");
                    return;
                }
                createRow(dataTable, item);
            }

            sendQueryResultBatch(batch, true, new Genetec.Sdk.Queries.QueryResultError(), (ReportQueryType)45);
        }

        /// <summary>
        /// Batches already sent stay sent when cancellation arrives partway through.
        /// </summary>
        public static async Task ProcessChunksWithImagesAsync<T>(
            IEnumerable<T> objects,
            IEngine engine,
            Func<List<T>, List<Snapshot>> toSnapshotList,
            int endTime,
            CancellationTokenSource cts,
            Action<DataTable> addColumns,
            Func<DataTable, T, DataRow> createRow,
            Func<T, int> getId,
            Func<bool> isQueryCancelled,
            SendQueryResultBatch sendQueryResultBatch,
            string imageColumnName)
        {
            var imageStopwatchTot = new Stopwatch();
            imageStopwatchTot.Start();

            // Cancellation is checked before each chunk, so no new snapshot request starts after
            // cancellation is seen.
            foreach (var chunk in Utilities.Partition(objects, 10))
            {
                if (isQueryCancelled())
                {
                    Log.Debug("Query cancelled ProcessChunksWithImagesAsync");
                    return;
                }

                var snapshotService = new SnapshotService();
                // The caller's token source goes to the snapshot request, so cancelling it can
                // interrupt an in-flight fetch.
                var imageDataList = await snapshotService.GetSnapshotsAsync(engine, toSnapshotList(chunk.ToList()), endTime, cts);

                var batch = new DataSet();
                var dataTable = new DataTable();
                batch.Tables.Add(dataTable);
                addColumns(dataTable);

                // A null snapshot result yields an empty map, so every row in the chunk gets
                // DBNull. Duplicate DatabaseId values would make ToDictionary throw.
                var resultSet = imageDataList?.ToDictionary(img => img.DatabaseId, img => img.Image) ?? new Dictionary<int, byte[]>();

                foreach (var item in chunk)
                {
                    if (isQueryCancelled())
                    {
                        Log.Debug("Query cancelled Task.Run");
                        return;
                    }

                    var row = createRow(dataTable, item);

                    // An item whose getId returns 7 receives the image of the snapshot with
                    // DatabaseId 7; items without a match get DBNull, so the column is always set.
                    if (resultSet.TryGetValue(getId(item), out var imageData))
                    {
                        row[imageColumnName] = imageData;
                    }
                    else
                    {
                        row[imageColumnName] = DBNull.Value;
                    }
                }

                // Each chunk goes out as its own batch as soon as its images arrive.
                sendQueryResultBatch(batch, true, new Genetec.Sdk.Queries.QueryResultError(), (ReportQueryType)45);
            }

            Log.Debug($"Tot Time getting image {imageStopwatchTot.ElapsedMilliseconds} ms");
        }
    }
}
