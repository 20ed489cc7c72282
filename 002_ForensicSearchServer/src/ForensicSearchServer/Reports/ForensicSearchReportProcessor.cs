/*
 * Runs a forensic search report query. It parses the serialized filter, queries the database for
 * matching video objects over a UTC time range, drops objects outside any per-camera selection
 * area, and sends the rows back through the SendQueryResultBatch callback. Without images, all
 * rows go out in one batch. With images, the results are handled in chunks of ten; each chunk's
 * snapshots are requested with the search's own cancellation token and sent as a separate batch.
 * Each new query cancels and replaces the shared token source under ctsLock, and CancelSearch
 * cancels that same source and the database connection, so another thread can stop a search. While
 * the database call blocks, a timer sends an empty keep-alive batch every minute.
 */
namespace ForensicSearchServer.Reports
{
    using Telvonex.ApplicationTracking;
    using Telvonex.LoggerRegistryConfig;
    using Telvonex.OptimizerCommon.Metadata.VideoObjectSearch;
    using ForensicSearchCommon.Models;
    using VideoObject = ForensicSearchCommon.Models.VideoObject;
    using ForensicSearchServer.ForensicSearch;
    using static ForensicSearchServer.Modules.QueryManager;
    using ForensicSearchServer.Persistence.Contracts;
    using ForensicSearchServer.Persistence.Helpers;
    using ForensicSearchServer.Reports.SelectionMask;
    using Genetec.Sdk;
    using Genetec.Sdk.Entities.Utilities;
    using Genetec.Sdk.Media;
    using Genetec.Sdk.Plugin;
    using Genetec.Sdk.Queries;
    using ForensicSearchCommon.Filters;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class ForensicSearchReportProcessor : IDisposable
    {
        /// <summary>
        /// Source of the video objects; CancelSearch cuts its blocking query short through
        /// CancelGetVideoObjectConnection.
        /// </summary>
        private readonly IDbManager dbManager;
        /// <summary>
        /// Passed to the snapshot service to fetch the images for each chunk.
        /// </summary>
        private readonly IEngine engine;

        /// <summary>
        /// Replaced on every query, but the running search works through its own local copy, so a
        /// later query swapping this field does not change the service an earlier one uses.
        /// </summary>
        private ISnapshotService snapshotService;

        /// <summary>
        /// Token source of the most recent query; it is swapped only under ctsLock.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Taken while the token source is cancelled, disposed or replaced, so CancelSearch never
        /// cancels a disposed source.
        /// </summary>
        private readonly object ctsLock = new object();

        public ForensicSearchReportProcessor(IDbManager dbManager, IEngine engine)
        {
            this.dbManager = dbManager;
            this.engine = engine;
        }

        /// <summary>
        /// Queries, filters and streams one report. isQueryCancelled is polled before the query and
        /// before each row or chunk, and a true result returns without sending the remaining
        /// batches. Exceptions from the database call reach the caller after the keep-alive timer
        /// is stopped.
        /// </summary>
        public async Task ProcessForensicSearchReportCustomQueryAsync(List<Guid> cameras, CustomQuery query, Func<bool> isQueryCancelled, SendQueryResultBatch sendQueryResultBatch)
        {
            Log.Debug("ProcessForensicSearchReportCustomQuery");

            // A fresh token and snapshot service per query, so cancelling the old search does not
            // affect this one; this search keeps its own two for all of its chunks.
            CancellationTokenSource searchCts;
            lock (ctsLock)
            {
                // Cancelling last query
                cts?.Cancel();
                cts?.Dispose();
                // The field and the local point to the same source, so CancelSearch reaches this
                // search's snapshot requests even though the loop uses the local.
                searchCts = cts = new CancellationTokenSource();
            }
            var searchSnapshotService = snapshotService = new SnapshotService();
            // Checked only after the previous search is cancelled, so a query that is already
            // cancelled still stops its predecessor.
            if (isQueryCancelled())
            {
                Log.Debug("Query cancelled");
                return;
            }

            ForensicSearchReportFilter forensicReportFilter = null;
            ObjectTypeFilter objectTypeFilter = null;
            // Stays true when FilterData is null. A null IncludeImages from the filter also takes
            // the image branch, since only an explicit false skips images.
            bool? includeImages = true;
            List<SelectionRectangle> cameraSelection = null;

            if (query.FilterData != null)
            {
                forensicReportFilter = SerializationHelper.DeserializeFromString<ForensicSearchReportFilter>(query.FilterData);
                objectTypeFilter = new ObjectTypeFilter(forensicReportFilter.IsHuman, forensicReportFilter.IsVehicle, forensicReportFilter.IsBike, forensicReportFilter.IsBus, forensicReportFilter.IsCar, forensicReportFilter.IsTruck, forensicReportFilter.IsFace, forensicReportFilter.IsLicensePlate);
                cameraSelection = forensicReportFilter.CameraSelectionAreas;
                includeImages = forensicReportFilter.IncludeImages;
            }
            else
            {
                // An empty filter lets the color arguments and TrackSearch below read its
                // properties; objectTypeFilter itself stays null.
                forensicReportFilter = new ForensicSearchReportFilter();
            }

            // The service removes rectangles for cameras not in this query from the filter's own
            // list, so the region-of-interest flag that TrackSearch reads afterwards reflects only
            // the queried cameras.
            ISelectionMaskService maskService = new SelectionMaskService(cameraSelection, cameras);

            DateTime startTime = query.TimeRange.DateTime.ToUniversalTime();
            DateTime endTime = EndDate(query.TimeRange).ToUniversalTime();

            // For some strange reason the startDate may be set to DateTime.MinDate and not
            // Jan 1st 1997. This caused an exception in SQL Server which could not convert
            // the date to a valid time. Adjusting year to 1997 if less works in this case.
            if (startTime.Year < 1997)
            {
                // Example: DateTime.MinValue has year 1, so AddYears(1996) moves it to 1 January
                // 1997 at the same time of day.
                startTime = startTime.AddYears(1997 - startTime.Year);
            }

            // Sends a Search tracking event with a summary of the object types and selection
            // areas, plus the range length in days.
            TrackSearch(forensicReportFilter, query.TimeRange);

            Log.Debug($"Query start {startTime} end {endTime}");

            // Fires first after 60 s and then every 60 s, passing the callback as state to
            // KeepAlive.
            Timer timer = new Timer(KeepAlive, sendQueryResultBatch, 60000, 60000);

            // The query blocks this thread; CancelSearch cancels its connection from outside.
            List<VideoObject> result;
            try
            {
                result = dbManager.GetVideoObjects(cameras, startTime, endTime, objectTypeFilter, forensicReportFilter.VehicleColor, forensicReportFilter.UpperBodyColor, forensicReportFilter.LowerBodyColor, query.MaximumResultCount).ToList();
            }
            finally
            {
                // Disposed right after the query, also when it throws, so no keep-alive batch is
                // interleaved with result batches or sent after the search ends.
                timer.Dispose();
            }

            if (maskService.IsAnyAreaSelected)
            {
                // Keeps objects whose motion mask overlaps a selected area of their camera;
                // objects from cameras without a selection are all kept.
                result.RemoveAll(x => !maskService.IsInSelection(x.CameraId, x.MotionMask32));
            }

            Log.Debug($"Report found {result.Count} rows in database");

            // Without images, every row goes into one table that is sent once; cancelling midway
            // returns before anything is sent.
            if (includeImages == false)
            {
                DataSet dataSet = new DataSet();
                DataTable dataTable = new DataTable();
                dataSet.Tables.Add(dataTable);
                AddColumns(dataTable);
                foreach (VideoObject videoObject in result)
                {
                    if (isQueryCancelled())
                    {
                        Log.Debug("Query cancelled");
                        return;
                    }
                    CreateRow(dataTable, videoObject);
                }
                sendQueryResultBatch(dataSet, true, new QueryResultError(), ReportQueryType.IncidentInquiry);
            }
            else
            {
                // Get images and send them batch wise
                int chunkSize = 10;
                // Each chunk's snapshots are fetched and its batch sent before the next chunk
                // starts, because the continuation is awaited inside the loop.
                var chunkedList = Utilities.Partition(result, chunkSize);
                Stopwatch imageStopwatchTot = new Stopwatch();
                imageStopwatchTot.Start();
                int timeout = 1000;

                int chunkCounter = 0;
                foreach (var chunk in chunkedList)
                {
                    chunkCounter++;
                    if (isQueryCancelled())
                    {
                        Log.Debug("Query cancelled");
                        return;
                    }
                    Stopwatch imageStopwatch = new Stopwatch();
                    imageStopwatch.Start();

                    // searchCts is passed rather than the field, so this call is cancelled by
                    // CancelSearch or by the next query cancelling the same source.
                    await searchSnapshotService.GetSnapshotsAsync(engine, chunk.ToList(), timeout, searchCts).ContinueWith(
                        t =>
                    {
                        // Only the first five chunks log their fetch time.
                        if (chunkCounter <= 5)
                        {
                            Log.Debug($"Time getting image chunk {imageStopwatch.ElapsedMilliseconds} ms");
                        }
                        // A null result means no images: the rows are still created and sent, each
                        // without an image.
                        if (t.Result != null)
                        {
                            if (t.Result.Count < chunkSize)
                            {
                                Log.Debug($"Missing images {chunkSize - t.Result.Count}");
                            }
                        }

                        // Create dataset
                        DataSet dataSet = new DataSet();
                        DataTable dataTable = new DataTable();
                        dataSet.Tables.Add(dataTable);
                        AddColumns(dataTable);

                        foreach (VideoObject videoObject in chunk)
                        {
                            if (isQueryCancelled())
                            {
                                Log.Debug("Query cancelled");
                                // This return leaves only the continuation, so this chunk sends
                                // nothing; the loop then stops at the next chunk's cancellation
                                // check.
                                return;
                            }

                            DataRow dataRow = CreateRow(dataTable, videoObject);
                            if (t.Result != null)
                            {
                                // Matches a snapshot to the object by DatabaseId against the
                                // object's ID; an object with no snapshot gets null.
                                dataRow["IncidentImage"] =
                                    t.Result.FirstOrDefault(
                                        i => (i.DatabaseId == videoObject.ID))?.Image;
                            }
                            else
                            {
                                Log.Debug("IMAGE RESULT NULL");
                            }
                        }

                        sendQueryResultBatch(dataSet, true, new QueryResultError(), ReportQueryType.IncidentInquiry);
                    });
                }

                Log.Debug($"Tot Time getting image {imageStopwatchTot.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>
        /// Sends an empty DataSet through the same callback as the results, so the caller sees
        /// activity while the database query runs; state carries the callback given to the Timer.
        /// </summary>
        private void KeepAlive(Object state)
        {
            Log.Debug("KeepAlive Alive");
            var func = (SendQueryResultBatch)state;
            DataSet dataSet = new DataSet();
            func(dataSet, true, new QueryResultError(), ReportQueryType.IncidentInquiry);
        }

        /// <summary>
        /// Returns the end of the query range. It falls back to the current UTC time when the range
        /// is missing, starts at or after now, or has a span of TimeSpan.MaxValue. Example: a start
        /// of 10:00 with a 2 hour span gives 12:00.
        /// </summary>
        public DateTime EndDate(TimeRange range)
        {
            var currentTime = DateTime.UtcNow;

            var endDate = currentTime;


            if (range is null || range.DateTime <= DateTime.MinValue || range.DateTime >= currentTime || range.TimeSpan >= TimeSpan.MaxValue)
            {
                return endDate;
            }

            try
            {
                // If the sum passes DateTime.MaxValue the addition throws; the catch logs the
                // values and the current time is returned.
                endDate = range.DateTime + range.TimeSpan;
            }
            catch (Exception)
            {
                Log.Debug("Received bad values for time filtering. StartTime: " +
                    string.Format("{0} TimeSpan: {1}", range.DateTime, range.TimeSpan));
            }
            return endDate;
        }

        /// <summary>
        /// Cancels the current search's token, which stops its pending snapshot requests, then
        /// cancels the database connection to end a blocking GetVideoObjects call.
        /// </summary>
        public void CancelSearch()
        {
            lock (ctsLock)
            {
                cts.Cancel();
            }
            Log.Debug("CancelSearch CancelGetVideoObjectConnection");
            dbManager.CancelGetVideoObjectConnection();
        }

        /// <summary>
        /// Disposes only the token source of the latest query.
        /// </summary>
        public void Dispose()
        {
            cts.Dispose();
        }

        /// <summary>
        /// Fills one row from a video object, adds it to the table, and returns it so the caller
        /// can attach the image. Color examples: named colors X and Y give X/Y; a vehicle with X
        /// and Unknown gives X/Unknown; a vehicle with both Unknown gives an empty string; a
        /// non-vehicle with X and Unknown gives X.
        /// </summary>
        private DataRow CreateRow(DataTable dataTable, VideoObject videoObject)
        {
            var row = dataTable.NewRow();
            // Enum.GetName gives null for a value not defined in ObjectClassType.
            row["Type"] = Enum.GetName(typeof(ObjectClassType), videoObject.MainObjectType);

            if (videoObject.PrimaryColor == (int)KnownColor.Unknown)
            {
                if (videoObject.MainObjectType == (int)ObjectClassType.Vehicle)
                {
                    // The cell starts as DBNull, whose string form is empty, so this yields
                    // Unknown; a named secondary color then appends a slash and its name.
                    row["Color"] += "Unknown";
                }
                else
                {
                    row["Color"] = string.Empty;
                }
            }
            else
            {
                row["Color"] = Enum.GetName(typeof(KnownColor), videoObject.PrimaryColor);
            }
            if (videoObject.SecondaryColor == (int)KnownColor.Unknown)
            {
                if (videoObject.MainObjectType == (int)ObjectClassType.Vehicle)
                {
                    if (videoObject.PrimaryColor == (int)KnownColor.Unknown)
                    {
                        row["Color"] = string.Empty;
                    }
                    else
                    {
                        row["Color"] += "/Unknown";
                    }
                }
            }
            else
            {
                row["Color"] += "/" + Enum.GetName(typeof(KnownColor), videoObject.SecondaryColor);
            }

            // NaN when the object has no positive lifetime, which leaves AverageSpeed empty.
            // Example: a travel distance of 2.5 over 5 seconds gives 0.5, stored as 50.
            double averageMovementSpeed = (videoObject.DeathTime > videoObject.BornTime) ? videoObject.TravelDistance / (videoObject.DeathTime - videoObject.BornTime).TotalSeconds : double.NaN;
            if (!double.IsNaN(averageMovementSpeed))
            {
                row["AverageSpeed"] = Convert.ToInt32(averageMovementSpeed * 100); // cm
            }
            row["Time"] = videoObject.HighlightTime;
            row["TravelDistance"] = Convert.ToInt32(videoObject.TravelDistance * 100); // cm
            row["Camera"] = videoObject.CameraId;
            // Seconds between BornTime and DeathTime.
            row["Duration"] = (videoObject.DeathTime - videoObject.BornTime).TotalSeconds;
            dataTable.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// Builds a JSON-like summary such as {"ObjectType":"Human,Car","RegionOfInterest":"1"} and
        /// sends it as a tracking event with the range length in days.
        /// </summary>
        private string TrackSearch(ForensicSearchReportFilter forensicReportFilter, TimeRange timeRange)
        {
            string filterString = "{";
            filterString += GetObjectTypeTrackString(forensicReportFilter);
            filterString += GetRegionOfInterestTrackString(forensicReportFilter);
            filterString += "}";
            TrackerFactory.Instance.TrackEvent("Search", new Dictionary<string, string>(){ { "Filters", filterString } }, new Dictionary<string, double>() { { "TimeRangeDays", timeRange.TimeSpan.TotalDays } });
            return filterString;
        }

        /// <summary>
        /// Column names must match the keys written by CreateRow and the image loop; Time is kept
        /// in UTC mode.
        /// </summary>
        private void AddColumns(DataTable dataTable)
        {
            dataTable.Columns.Add("Type", typeof(string));
            dataTable.Columns.Add("Color", typeof(string));
            dataTable.Columns.Add("AverageSpeed", typeof(double));
            dataTable.Columns.Add("TravelDistance", typeof(double));
            dataTable.Columns.Add("Time", typeof(DateTime)).DateTimeMode = DataSetDateTime.Utc;
            dataTable.Columns.Add("Camera", typeof(Guid));
            dataTable.Columns.Add("IncidentImage", typeof(byte[]));
            dataTable.Columns.Add("Duration", typeof(int));
        }

        /// <summary>
        /// Adds only a marker that at least one selection area exists, not the areas themselves.
        /// </summary>
        private string GetRegionOfInterestTrackString(ForensicSearchReportFilter forensicReportFilter)
        {
            string rois = string.Empty;

            if (forensicReportFilter.CameraSelectionAreas != null && forensicReportFilter.CameraSelectionAreas.Count > 0)
            {
                rois = ",\"RegionOfInterest\":\"1\"";
            }
            return rois;
        }
        /// <summary>
        /// Lists the set flags in the fixed order Human, Bus, Bike, Car, Truck, Vehicle, and trims
        /// the trailing comma; IsFace and IsLicensePlate are not checked here. With none of these
        /// set, the value is All.
        /// </summary>
        private string GetObjectTypeTrackString(ForensicSearchReportFilter forensicReportFilter)
        {
            string objectTypes = "\"ObjectType\":\"";
            bool isAll = true;

            if (forensicReportFilter.IsHuman)
            {
                objectTypes += "Human,";
                isAll = false;
            }
            if (forensicReportFilter.IsBus)
            {
                objectTypes += "Bus,";
                isAll = false;
            }
            if (forensicReportFilter.IsBike)
            {
                objectTypes += "Bike,";
                isAll = false;
            }
            if (forensicReportFilter.IsCar)
            {
                objectTypes += "Car,";
                isAll = false;
            }
            if (forensicReportFilter.IsTruck)
            {
                objectTypes += "Truck,";
                isAll = false;
            }
            if (forensicReportFilter.IsVehicle)
            {
                objectTypes += "Vehicle,";
                isAll = false;
            }
            if (isAll)
            {
                objectTypes += "All";
            }

            if (objectTypes.EndsWith(","))
            {
                objectTypes = objectTypes.Substring(0, objectTypes.Length - 1);
            }

            objectTypes += "\"";

            return objectTypes;
        }
    }
}
