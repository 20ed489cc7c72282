// Goes through all Video Object Analysis metadata for given Camera ID
// and tries to find those that match search criteria,
// if match is found, it adds it to the database

namespace ForensicSearchServer.ForensicSearch
{
    using System;
    using System.Linq;
    using System.Threading;
    using Telvonex.OptimizerCommon.Metadata;
    using Telvonex.OptimizerCommon.Metadata.VideoObjectSearch;
    using ForensicSearchCommon.Models;
    using ForensicSearchServer.Persistence.Contracts;
    using Genetec.Sdk;
    using Genetec.Sdk.Entities;
    using Telvonex.SearchAgents.ForensicSearch;
    using KnownColor = Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.KnownColor;

    using Telvonex.LoggerRegistryConfig;
    /// <summary>
    /// StartSearch sets the fields that the OnMatch handler reads and subscribes before starting
    /// the search, so both are ready when the first match arrives.
    /// </summary>
    public class VideoSearcher : IDisposable
    {
        private IDbManager dbManager;
        /// <summary>
        /// Timed around each database write in the match handler; created in StartSearch and
        /// disposed in Dispose.
        /// </summary>
        MetadataTimeLog databaseWriteTimeLog;
        private bool disposedValue;

        public void StartSearch(Genetec.Sdk.Engine engine, IDbManager dbManager, Camera camera, 
            CancellationToken ct)
        {
            this.dbManager = dbManager;
            VideoObjectSearcher videoObjectSearcher = new VideoObjectSearcher();

            Log.Debug("Start videoObjectSearcher " + camera.Guid.ToString());

            videoObjectSearcher.OnMatch += VideoObjectSearcher_OnMatch;

            // Searches exactly one device, built from this camera's name and GUID.
            var searchParameters = new SearchParameters(new System.Collections.Generic.List<DeviceParameters>() { new DeviceParameters(new Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.Item(camera.Name, camera.Guid), null) }, true, null);
            databaseWriteTimeLog = new MetadataTimeLog(camera.Name, "DATABASE_WRITE");
            // Blocking on Result makes StartSearch return only when the search has ended; a search
            // failure surfaces as an AggregateException thrown here.
            _ = videoObjectSearcher.StartAsync(searchParameters, engine, dbManager, ct).Result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    databaseWriteTimeLog?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Truncates source string to maximum 20 characters to match OPT database schema
        /// </summary>
        private string GetTruncatedSource(string source)
        {
            if (source == null)
            {
                return string.Empty;
            }
            
            // Used both for stored SourceIds and when comparing sources in ShouldSkipObject, so
            // the comparison matches the stored form; "objectanalytics" has 15 characters and
            // passes unchanged.
            return source.Length > 20 ? source.Substring(0, 20) : source;
        }

        private void VideoObjectSearcher_OnMatch(object sender, VideoObjectsFoundEventArgs e)
        {
            // Each object is handled independently; a skipped object or a failed insert doesn't
            // stop the rest.
            foreach (var item in e.VideoObjects)
            {
                if (ShouldSkipObject(item))
                {
                    continue;
                }

                if (item.Duration.TotalSeconds >= 1)
                {
                    databaseWriteTimeLog.Start();
                    // AddVideoObject reports failure with a negative value; it is only logged and
                    // the loop moves on.
                    if (dbManager.AddVideoObject(CreateVideoObject(item)) < 0)
                    {
                        Log.Debug("Error adding video object to database");
                    }
                    databaseWriteTimeLog.Stop();
                }
            }
        }

        /// <summary>
        /// Determines whether a video object should be skipped based on size and source criteria
        /// </summary>
        /// <param name="item">The video object to evaluate</param>
        /// <returns>True if the object should be skipped, false otherwise</returns>
        private bool ShouldSkipObject(Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.VideoObject item)
        {
            // Skip unclassified objects from scene analysis
            if (item.Id.Source != null && 
                (item.Id.Source.Equals("AnalyticsSceneDescription") || 
                 item.Id.Source.Equals(GetTruncatedSource("objectanalytics"))) && 
                item.ObjectClassType == ObjectClassType.Unknown)
            {
                return true;
            }

            // Minimum height and width of object
            const double minHeightWidth = 5.0;
            
            // Scaled by 100, so the 5.0 threshold corresponds to a habitat value of 0.05.
            var width = 100 * item.ObjectTrackingInfo.Habitat.Width;
            var height = 100 * item.ObjectTrackingInfo.Habitat.Height;
            
            // Both dimensions must be small: a habitat of 0.03 by 0.2 gives 3 and 20, so it is
            // kept.
            if (width < minHeightWidth && height < minHeightWidth)
            {
                return true;
            }
            
            // Skip objects shorter than 1 sec
            return item.Duration.TotalSeconds < 1;
        }

        private ForensicSearchCommon.Models.VideoObject CreateVideoObject(Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.VideoObject videoData)
        {
            var videoObject = new ForensicSearchCommon.Models.VideoObject();
            videoObject.ObjectId = videoData.Id.ObjectId;
            videoObject.SourceId = GetTruncatedSource(videoData.Id.Source);
            videoObject.CameraId = new Guid(videoData.Id.DeviceId.Id);
            videoObject.HighlightTime = videoData.HighlightTimeUtc; 
            videoObject.TravelDistance = (float)videoData.ObjectTrackingInfo.TravelDistance;
            videoObject.BornTime = videoData.StartTimeUtc;
            videoObject.DeathTime = videoData.EndTimeUtc;
            videoObject.InnerHabitatWidth = (float)videoData.ObjectTrackingInfo.Habitat.Width;
            videoObject.InnerHabitatHeight = (float)videoData.ObjectTrackingInfo.Habitat.Height;
            var rectangle = videoData.ObjectTrackingInfo.BoundingBoxSequence.GetFirstOrDefaultFromTime(videoData.HighlightTimeUtc, new TimeSpan(0));
            videoObject.HighlightBoundingRectLeft = (float)rectangle.Left;
            videoObject.HighlightBoundingRectTop = (float)rectangle.Top;
            videoObject.HighlightBoundingRectWidth = (float)rectangle.Width;
            videoObject.HighlightBoundingRectHeight = (float)rectangle.Height;

            // Packs the motion mask bits into bytes for storage.
            videoObject.MotionMask32 = this.BitArrayToByte(videoData.ObjectTrackingInfo.MotionMask.GetMask());

            // The stored main type is the ObjectClassType number, so renumbering that enum changes
            // what is written.
            videoObject.MainObjectType = (int)videoData.ObjectClassType;

            // Humans store upper clothing color as primary and lower as secondary; the vehicle
            // classes store only a primary color. Other classes, and any failed TryGetColor, leave
            // the color fields at their defaults.
            if (videoObject.MainObjectType == (int)ObjectClassType.Human)
            {
                if (videoData.TryGetColor(ObjectColor.ClothingUpper, out KnownColor upperColor))
                {
                    videoObject.PrimaryColor = (int)upperColor;
                }
                if (videoData.TryGetColor(ObjectColor.ClothingLower, out KnownColor lowerColor))
                {
                    videoObject.SecondaryColor = (int)lowerColor;
                }
            }
            else if (videoObject.MainObjectType == (int)ObjectClassType.Vehicle || 
                     videoObject.MainObjectType == (int)ObjectClassType.Bike || 
                     videoObject.MainObjectType == (int)ObjectClassType.Car || 
                     videoObject.MainObjectType == (int)ObjectClassType.Bus || 
                     videoObject.MainObjectType == (int)ObjectClassType.Truck)
            {
                if (videoData.TryGetColor(ObjectColor.Vehicle, out KnownColor colorVehicle))
                {
                    videoObject.PrimaryColor = (int)colorVehicle;
                }
            }

            return videoObject;
        }

        private Byte[] BitArrayToByte(System.Collections.BitArray values)
        {
            // (n-1)/8+1 rounds up to whole bytes: 32 bits give 4 bytes and 33 give 5. An empty
            // array still gives one zero byte, because -1/8 truncates to 0.
            byte[] bytes = new byte[(values.Length - 1) / 8 + 1];
            // BitArray.CopyTo puts bit 0 in the least significant bit of byte 0.
            values.CopyTo(bytes, 0);
            return bytes;
        }
    }
}
