using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.VideoObjectSearch;
using Telvonex.SearchAgents.ForensicSearch;
using ForensicSearchCommon.Filters;
using ForensicSearchCommon.Models;
using ForensicSearchServer.Persistence;
using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Reports.SelectionMask;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Plugin;
using VideoObject = ForensicSearchCommon.Models.VideoObject;

namespace ForensicSearchServer.ForensicSearch
{
    public class VideoSearcher
    {
        private IDbManager dbManager;
        MetadaTimeLog metadaTimeWriteDatabaseLog;

        /// <summary>
        /// Blocks the calling thread until the metadata search for this camera finishes or ct stops
        /// it. Matches are written to the database as they arrive through OnMatch.
        /// </summary>
        public void StartSearch(Engine engine, IDbManager dbManager, Camera camera, CancellationToken ct)
        {
            this.dbManager = dbManager;
            var videoObjectSearcher = new VideoObjectSearcher();

            Log.Debug("Start videoObjectSearcher " + camera.Guid);
            videoObjectSearcher.OnMatch += VideoObjectSearcher_OnMatch;

            var rangeList = new List<DeviceParameters> { new DeviceParameters(new Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.Item(camera.Name, camera.Guid), null) };
            var searchParameters = new SearchParameters(rangeList, true, null);

            metadaTimeWriteDatabaseLog = new MetadaTimeLog(camera.Name, "DATABASE_WRITE");

            var source = videoObjectSearcher.StartAsync(searchParameters, engine, dbManager, ct);
            var result = source.Result;
        }

        /// <summary>
        /// Get truncated source of dynamic meta data streams.
        /// </summary>
        private string GetTruncatedSource(string source)
        {
            if (source == null)
                return string.Empty;

            if (source.Length > 20)
            {
                return source.Substring(0, 20);
            }

            return source;
        }

        private void VideoObjectSearcher_OnMatch(object sender, VideoObjectsFoundEventArgs e)
        {
            foreach (var item in e.VideoObjects)
            {
                // Unclassified objects from these two sources are dropped. The second source is
                // compared in its truncated form, the same form CreateVideoObject stores.
                if (item.Id.Source != null && (item.Id.Source.Equals("AnalyticsSceneDescription")
                    || item.Id.Source.Equals(GetTruncatedSource("objectanalytics")))
                    && (int)item.ObjectClassType == (int)Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType.Unknown)
                {
                    continue;
                }

                // Habitat size is a fraction of the frame, scaled here to percent. An object is
                // kept when either side is at least 5%.
                var minSize = 5;    // %

                var width = 100 * item.ObjectTrackingInfo.Habitat.Width;
                var height = 100 * item.ObjectTrackingInfo.Habitat.Height;
                if (width < minSize && height < minSize)
                    continue;

                // Objects tracked for less than one second are not stored.
                if (item.Duration.TotalSeconds >= 1)
                {
                    metadaTimeWriteDatabaseLog.Start();
                    // AddVideoObject signals failure with a negative result. The failure is
                    // logged, and processing goes on with the next object.
                    if (dbManager.AddVideoObject(CreateVideoObject(item)) < 0)
                    {
                        Log.Debug("Error adding video object to database");
                    }
                    metadaTimeWriteDatabaseLog.Stop();
                }
            }
        }

        private VideoObject CreateVideoObject(Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.VideoObject videoData)
        {
            var videoObject = new VideoObject();

            videoObject.ObjectId = videoData.Id.ObjectId;
            videoObject.SourceId = GetTruncatedSource(videoData.Id.Source);
            videoObject.CameraId = new Guid(videoData.Id.DeviceId.Id);
            videoObject.HighlightTime = videoData.HighlightTimeUtc;
            videoObject.TravelDistance = (float)videoData.ObjectTrackingInfo.TravelDistance;
            videoObject.BornTime = videoData.StartTimeUtc;
            videoObject.DeathTime = videoData.EndTimeUtc;
            videoObject.InnerHabitatWidth = (float)videoData.ObjectTrackingInfo.Habitat.Width;
            videoObject.InnerHabitatHeight = (float)videoData.ObjectTrackingInfo.Habitat.Height;

            // Uses the bounding box taken at the highlight time, the same box SnapshotService
            // later crops around.
            var rectangle = videoData.ObjectTrackingInfo.BoundingBoxSequence.GetFirstOrDefaultFromTime(
                videoData.HighlightTimeUtc, TimeSpan.Zero);

            videoObject.HighlightBoundingRectTop = (float)rectangle.Top;
            videoObject.HighlightBoundingRectLeft = (float)rectangle.Left;
            videoObject.HighlightBoundingRectWidth = (float)rectangle.Width;
            videoObject.HighlightBoundingRectHeight = (float)rectangle.Height;
            videoObject.MotionMask32 = BitArrayToByte(videoData.ObjectTrackingInfo.MotionMask.GetMask());

            videoObject.MainObjectType = (int)videoData.ObjectClassType;

            // People get an upper and a lower clothing colour. Vehicle classes get one body
            // colour. Any colour not reported keeps its default value.
            if (videoObject.MainObjectType == (int)Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType.Human)
            {
                // Check for color on the human upper and lower body.
                if (videoData.TryGetColor(Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectColor.ClothingUpper, out KnownColor color))
                {
                    videoObject.PrimaryColor = (int)color;
                }
                if (videoData.TryGetColor(Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectColor.ClothingLower, out KnownColor secondaryColor))
                {
                    videoObject.SecondaryColor = (int)secondaryColor;
                }
            }
            else if (videoObject.MainObjectType == (int)Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType.Vehicle ||
                videoObject.MainObjectType == (int)Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType.Bike ||
                videoObject.MainObjectType == (int)Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType.Car ||
                videoObject.MainObjectType == (int)Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType.Bus ||
                videoObject.MainObjectType == (int)Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType.Truck)
            {
                if (videoData.TryGetColor(Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectColor.Vehicle, out KnownColor color))
                {
                    videoObject.PrimaryColor = (int)color;
                }
            }

            return videoObject;
        }

        /// <summary>
        /// Packs the mask into the fewest bytes that hold every bit, e.g. 32 bits into 4 bytes and
        /// 33 bits into 5.
        /// </summary>
        private byte[] BitArrayToByte(BitArray values)
        {
            var resultBytes = new byte[(values.Length - 1) / 8 + 1];
            values.CopyTo(resultBytes, 0);
            return resultBytes;
        }
    }
}
