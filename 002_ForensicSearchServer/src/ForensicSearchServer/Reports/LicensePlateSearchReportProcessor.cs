/*
 * Runs a license plate report query and streams the results back through the query callback. Each
 * query first cancels and replaces the shared token source under ctsLock. It then reads the filter
 * and computes a UTC time window. Next it reads the matching rows from the database manager while
 * a keep-alive timer runs, and sends them either all at once without images or in chunks with
 * snapshots through ReportProcessorUtils. CancelSearch stops both the image fetching and the
 * database read from another thread. The same AddColumns and CreateRow pair shapes the table in
 * both paths.
 */
using Telvonex.LoggerRegistryConfig;
using ForensicSearchCommon.Filters;
using ForensicSearchCommon.Models;
using ForensicSearchServer.ForensicSearch;
using static ForensicSearchServer.Modules.QueryManager;
using ForensicSearchServer.Persistence.Contracts;
using Genetec.Sdk;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Queries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.ApplicationTracking;

namespace ForensicSearchServer.Reports
{
    public class LicensePlateSearchReportProcessor : IDisposable
    {
        private readonly IDbManager dbManager;
        private readonly IEngine engine;
        private bool disposedValue;
        /// <summary>
        /// Replaced at the start of every query, so it always belongs to the newest query.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Taken while the token source is cancelled, disposed or replaced, so CancelSearch never
        /// cancels a disposed source.
        /// </summary>
        private readonly object ctsLock = new object();

        public LicensePlateSearchReportProcessor(IDbManager dbManager, IEngine engine)
        {
            this.dbManager = dbManager;
            this.engine = engine;
        }

        /// <summary>
        /// Returns without sending anything if the query is already cancelled after the token swap.
        /// </summary>
        public async Task ProcessLicencePlateSearchReportCustomQueryAsync(List<Guid> cameras, CustomQuery query, Func<bool> isQueryCancelled, SendQueryResultBatch sendQueryResultBatch)
        {
            Log.Debug("ProcessLicensePlateSearchReportCustomQuery");
            // Starting a new query cancels any earlier query still fetching images; this query
            // keeps its own token source for all of its chunks.
            CancellationTokenSource searchCts;
            lock (ctsLock)
            {
                // Cancelling before disposing lets an image fetch from the earlier query see the
                // cancellation instead of just losing its source.
                cts?.Cancel();
                cts?.Dispose();
                // If a newer query starts while this one is still running, the newer one cancels
                // and disposes this searchCts.
                searchCts = cts = new CancellationTokenSource();
            }

            if (isQueryCancelled.Invoke())
            {
                Log.Debug("ProcessLicensePlateSearchReportCustomQuery Query cancelled");
                return;
            }

            // get filter
            bool? includeImages = true;
            string licensePlateFilter = string.Empty;
            // Without FilterData there is no plate filter, which passes an empty string, and
            // images are included; a filter whose IncludeImages is null also keeps images, through
            // GetValueOrDefault(true).
            if (query.FilterData != null)
            {
                var filter = SerializationHelper.DeserializeFromString<LicensePlateSearchReportFilter>(query.FilterData);
                licensePlateFilter = filter.LicensePlate;
                includeImages = filter.IncludeImages;
            }

            // StartTime converts to UTC and lifts years before 1997 up to 1997. EndTime may return
            // a sum in the kind of range.DateTime, so ToUniversalTime brings it to UTC; the UtcNow
            // fallback is already UTC.
            DateTime start = TimeRangeUtils.StartTime(query.TimeRange.DateTime);
            DateTime end = TimeRangeUtils.EndTime(query.TimeRange).ToUniversalTime();
            // Reports the requested window length in days to the tracking service.
            TrackerFactory.Instance.TrackEvent("License Plate Search", "TimeRangeDays", query.TimeRange.TimeSpan.TotalDays);
            Log.Debug($"Query start {start} end {end}");

            // The timer must be created before the blocking query and disposed right after it,
            // also when the query throws.
            var keepAliveTimer = new KeepAliveTimer(sendQueryResultBatch);

            List<LicensePlateObject> objects;
            try
            {
                // ToList forces the whole read inside the try, so the keep-alive timer covers the
                // full database time and not a lazy enumeration later.
                objects = dbManager.GetLicensePlateObjects(cameras, start, end, licensePlateFilter, query.MaximumResultCount).ToList();
            }
            finally
            {
                keepAliveTimer.Dispose();
            }

            Log.Debug($"Report found {objects.Count} rows in database");
            // Rows are sent without snapshots only when the filter explicitly asked for no images.
            if (!includeImages.GetValueOrDefault(true))
            {
                ReportProcessorUtils.SendResultsWithoutImages(objects, isQueryCancelled, sendQueryResultBatch, AddColumns, CreateRow);
            }
            else
            {
                var imageStopwatchTot = new Stopwatch();
                imageStopwatchTot.Start();
                // Images land in the IncidentImage column created by AddColumns. They are matched
                // to rows by each object's ID, and the 1000 is passed through to every chunk's
                // snapshot request.
                await ReportProcessorUtils.ProcessChunksWithImagesAsync(
                    objects,
                    engine,
                    chunk => SnapshotSearchConverter.ConvertList(chunk.ToList()),
                    1000,
                    searchCts,
                    AddColumns,
                    CreateRow,
                    s => s.ID,
                    isQueryCancelled,
                    sendQueryResultBatch,
                    "IncidentImage"
                    );
                Log.Debug($"Tot Time getting image {imageStopwatchTot.ElapsedMilliseconds} ms");
            }
        }

        public void CancelSearch()
        {
            lock (ctsLock)
            {
                // Cancels whichever query currently owns cts; the database connection is cancelled
                // separately, because the token does not reach the blocking read.
                cts.Cancel();
            }
            Log.Debug("CancelSearch CancelGetLicensePlateObjectsConnection");
            dbManager.CancelGetLicensePlateObjectsConnection();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposedValue makes repeated Dispose calls do nothing; the token source is released only
        /// on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (cts != null)
                    {
                        cts.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Adds the row to the table before returning it, so the caller can still fill the image
        /// column; CreateRow itself leaves IncidentImage unset.
        /// </summary>
        private DataRow CreateRow(DataTable dataTable, LicensePlateObject licenseObject)
        {
            var dataRow = dataTable.NewRow();
            dataRow["Camera"] = licenseObject.CameraId;
            dataRow["Time"] = licenseObject.HighlightTime;
            dataRow["License Plate"] = licenseObject.LicensePlate;
            dataTable.Rows.Add(dataRow);
            return dataRow;
        }

        /// <summary>
        /// The column names here must match the keys used in CreateRow and the image column name
        /// passed to ProcessChunksWithImagesAsync. Time is marked UTC so its values are serialized
        /// as UTC.
        /// </summary>
        private void AddColumns(DataTable dataTable)
        {
            var timeColumn = dataTable.Columns.Add("Time", typeof(DateTime));
            timeColumn.DateTimeMode = DataSetDateTime.Utc;

            dataTable.Columns.Add("Camera", typeof(Guid));
            dataTable.Columns.Add("IncidentImage", typeof(byte[]));
            dataTable.Columns.Add("License Plate", typeof(string));
        }
    }
}
