using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.Analytics;
using Telvonex.OptimizerCommon.Metadata.Source;
using Telvonex.OptimizerCommon.Metadata.VideoObjectSearch;
using ForensicSearchServer.Persistence.Contracts;
using Genetec.Sdk;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.SearchAgents.ForensicSearch
{
    /// <summary>
    /// Keeps the video objects from earlier searches so that a repeated search can be answered
    /// before the recordings are read again. Uniqueness depends on how VideoObject defines
    /// equality.
    /// </summary>
    internal class VideoObjectCache
    {
        /// <summary>
        /// Gets the match count.
        /// </summary>
        /// <returns>
        /// The match count.
        /// </returns>
        public int VideoObjectCount => videoObjectCollection.Count();

        /// <summary>
        /// Gets the search report
        /// </summary>
        public SearchReport SearchReport { get; private set; }

        /// <summary>
        /// Tries to add the video object to the dictionary; if it is a duplicate, the existing object is kept.
        /// </summary>
        /// <param name="videoObject">The video object</param>
        public bool AddIfNotExist(VideoObject videoObject)
        {
            // Only the key matters, because the dictionary serves as a concurrent set. The method
            // returns false when an equal object is already cached.
            return videoObjectCollection.TryAdd(videoObject, 1);
        }

        /// <summary>
        /// Clean data
        /// </summary>
        public void Reset()
        {
            // Replaces the report instead of clearing it, so a report already handed to a caller
            // is not altered by later searches.
            SearchReport = new SearchReport();
            videoObjectCollection.Clear();
        }

        /// <summary>
        /// Merges reports for the same device with DeviceReport's + operator. The check and the
        /// write are two steps and are not atomic together.
        /// </summary>
        public void AddDeviceReport(DeviceId deviceId, DeviceReport deviceReport)
        {
            if (SearchReport.DeviceReports.ContainsKey(deviceId))
            {
                SearchReport.DeviceReports[deviceId] += deviceReport;
            }
            else
            {
                SearchReport.DeviceReports[deviceId] = deviceReport;
            }
        }

        /// <summary>
        /// For an unknown device this returns a fresh empty report, and that report is not stored
        /// in the cache.
        /// </summary>
        public DeviceReport GetDeviceReport(DeviceId deviceId)
        {
            return SearchReport.DeviceReports.ContainsKey(deviceId) ? SearchReport.DeviceReports[deviceId] : new DeviceReport(null);
        }

        public IEnumerable<VideoObject> GetObjects(SearchParameters searchParameters)
        {
            var result = new List<VideoObject>();

            foreach (var deviceParameters in searchParameters.DeviceParameters)
            {
                // The overlap test is inclusive at both ends. An object that touches a boundary
                // instant is included.
                foreach (var timeRange in deviceParameters.TimeRanges.Items)
                {
                    // An object that overlaps several ranges of the same device is added once per
                    // range, so the result can contain duplicates.
                    var searchFilter = videoObjectCollection.Keys.Where(v => v.Id.DeviceId == deviceParameters.DeviceId && v.EndTimeUtc >= timeRange.From
                                                                                                && v.StartTimeUtc <= timeRange.To);
                    result.AddRange(searchFilter);
                }
            }

            // Sorting is by start time only, and List.Sort is unstable, so objects with equal
            // start times come back in no fixed order.
            if (searchParameters.AscendingOrder)
            {
                result.Sort((a, b) => a.StartTimeUtc.CompareTo(b.StartTimeUtc));
            }
            else
            {
                result.Sort((a, b) => b.StartTimeUtc.CompareTo(a.StartTimeUtc));
            }

            return result;
        }

        private readonly ConcurrentDictionary<VideoObject, byte> videoObjectCollection = new ConcurrentDictionary<VideoObject, byte>();
    }

    /// <summary>
    /// Runs one search over several devices. Cached matches are reported first, then the recordings
    /// are read with one reader per device in parallel.
    /// </summary>
    internal class VideoObjectSearcher
    {
        private const double TravelDirectionThreshold = 0.1;
        private SearchParameters searchParameters;

        public event EventHandler<VideoObjectsFoundEventArgs> OnMatch;

        /// <summary>
        /// Gets how many match is found.
        /// </summary>
        public int MatchCount => matchCount;

        private int matchCount;

        private readonly VideoObjectCache videoObjectCache = new VideoObjectCache();

        /// <summary>
        /// The cache survives between calls only while device parameters and sort order stay equal.
        /// Any change discards it.
        /// </summary>
        public async Task<SearchReport> StartAsync(SearchParameters searchParameters, Engine engine, IDbManager dbManager, CancellationToken ct)
        {
            if (!IsParametersEqual(this.searchParameters, searchParameters))
            {
                videoObjectCache.Reset();
            }
            this.searchParameters = searchParameters;
            matchCount = 0;
            // Awaited before the readers start, so cached matches are raised before any match from
            // the recordings. If ct is already cancelled, this throws.
            await SearchCacheAsync(searchParameters, ct);
            var tasks = new List<Task<SearchReport>>();
            var remainingDevices = new List<DeviceParameters>();

            foreach (var deviceParameter in searchParameters.DeviceParameters)
            {
                // Each device gets its own reader and its own handler subscription. Matches from
                // all readers are raised through OnMatch, possibly at the same time on several
                // threads.
                var videoObjectSource = new VideoObjectReader(new MetadataPlaybackReader());
                videoObjectSource.OnObjectsFound += VideoObjectReader_OnObjectsFound;
                var deviceReport = videoObjectCache.GetDeviceReport(deviceParameter.DeviceId);
                // Each reader gets a parameter set with this one device and its time ranges. Sort
                // order and cookie are copied from the caller.
                var singleDeviceParameters = new SearchParameters(new List<DeviceParameters>
                    {
                        new DeviceParameters(deviceParameter.Device, deviceParameter.TimeRanges)
                    },
                    searchParameters.AscendingOrder,
                    searchParameters.Cookie);
                remainingDevices.Add(new DeviceParameters(deviceParameter.Device, deviceParameter.TimeRanges));
                tasks.Add(videoObjectSource.StartAsync(singleDeviceParameters, engine, dbManager, ct));
            }

            // Completes when every device reader finishes. If any reader faults or is cancelled,
            // its exception is rethrown here. Each reader's report is then merged into the cache.
            await Task.WhenAll(tasks);
            foreach (var report in tasks.SelectMany(t => t.Result.DeviceReports))
            {
                videoObjectCache.AddDeviceReport(report.Key, report.Value);
            }
            return videoObjectCache.SearchReport;
        }

        /// <summary>
        /// With an empty cache, no task is started and no OnMatch event is raised.
        /// </summary>
        private Task SearchCacheAsync(SearchParameters searchParameters, CancellationToken ct)
        {
            if (videoObjectCache.VideoObjectCount == 0)
            {
                return Task.CompletedTask;
            }

            // Passing ct means the task never starts if cancellation was already requested.
            // Awaiting it then throws TaskCanceledException.
            return Task.Run(() =>
            {
                var videoObjects = videoObjectCache.GetObjects(searchParameters);

                // Checked after the lookup so that a search cancelled in the meantime raises no
                // stale matches.
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                HandleNewObjects(videoObjects, searchParameters.Cookie);

            }, ct);
        }

        /// <summary>
        /// Handles the new objects by adding them to the tracker and raising 
        /// OnMatch if the tracker has new matches for the target object.
        /// </summary>
        /// <param name="videoObjects">The newly objects found.</param>
        /// <param name="cookie">The cookie.</param>
        private void HandleNewObjects(IEnumerable<VideoObject> videoObjects, object cookie)
        {
            // Counts batches, not objects. One call can carry many objects, or none when the cache
            // lookup finds nothing. Readers call this from several threads at once.
            Interlocked.Increment(ref matchCount);
            OnMatch?.Invoke(this, new VideoObjectsFoundEventArgs(videoObjects, cookie));
        }

        /// <summary>
        /// A null on either side counts as unequal, so the first search always resets the cache.
        /// </summary>
        private bool IsParametersEqual(SearchParameters s1, SearchParameters s2)
        {
            if (s1 == null ||
                s2 == null ||
                s1.AscendingOrder != s2.AscendingOrder)
            {
                return false;
            }

            // The comparison is a two-way set difference. Device order and repeated entries do not
            // matter, but it relies on the equality defined by DeviceParameters.
            var uniqueDeviceParam1 = s1.DeviceParameters.Except(s2.DeviceParameters).ToList();
            var uniqueDeviceParam2 = s2.DeviceParameters.Except(s1.DeviceParameters).ToList();

            return !uniqueDeviceParam1.Any() && !uniqueDeviceParam2.Any();
        }

        /// <summary>
        /// Handles the OnMatch event of the VideoObjectReader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="VideoObjectsFoundEventArgs"/> instance containing the event data.</param>
        private void VideoObjectReader_OnObjectsFound(object sender, VideoObjectsFoundEventArgs e)
        {
            // Found objects are kept in the cache, so a repeated search can answer from it.
            foreach (var videoObject in e.VideoObjects)
            {
                videoObjectCache.AddIfNotExist(videoObject);
            }
            HandleNewObjects(e.VideoObjects, e.Cookie);
        }
    }
}
