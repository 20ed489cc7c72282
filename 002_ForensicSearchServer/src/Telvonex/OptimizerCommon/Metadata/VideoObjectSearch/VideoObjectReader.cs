/*
 * Turns a stream of per-frame analytics metadata into whole tracked video objects for a forensic
 * search. StartAsync resets the per-search state, records the search direction and awaits the
 * metadata reader. Each metadata chunk the reader raises is parsed, and the parser's frame-object
 * events append frames to a cache keyed by device, object id and source. An object completes when
 * the parser lists it as deleted (ascending searches only) or when newer metadata for its device
 * lies more than ten minutes past its last cached frame; it is then removed from the cache,
 * summarised into a VideoObject and raised through OnObjectsFound. After the reader returns,
 * StartAsync fills the report with searched and data ranges and logs parse errors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Metadata.Analytics;
using Telvonex.OptimizerCommon.Metadata.Source;
using Telvonex.OptimizerCommon.Util;
using Dapper;
using Genetec.Sdk;
using ForensicSearchServer.Persistence.Contracts;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    internal class VideoObjectReader : IVideoObjectSource
    {
        /// <summary>
        /// Raised once per completed object, with a one-element list and the cookie of the metadata
        /// or object tree that completed it.
        /// </summary>
        public virtual event EventHandler<VideoObjectsFoundEventArgs> OnObjectsFound;

        private readonly MetadataParser metadataParser;
        private readonly IMetadataReader metadataReader;

        /// <summary>
        /// Frames for each object in arrival order, so the list runs forward in time for ascending
        /// searches and backward otherwise; entries leave when their object completes, and all at
        /// once when StartAsync clears the cache.
        /// </summary>
        private readonly FrameCache frameCache = new FrameCache();

        private SearchReport searchReport = new SearchReport();
        /// <summary>
        /// Parse results summed per device; only their error counts and last errors are read, when
        /// StartAsync logs them.
        /// </summary>
        private Dictionary<DeviceId, MetadataContent> metadataContents = new Dictionary<DeviceId, MetadataContent>();
        /// <summary>
        /// Time spans around metadata that carried analytics, per device; these become the report's
        /// data ranges.
        /// </summary>
        private Dictionary<DeviceId, TimeRangeCollection> dataRanges = new Dictionary<DeviceId, TimeRangeCollection>();
        /// <summary>
        /// Search direction; it decides frame order in the cache, which side of a frame list is
        /// start and end, the sign of the cleanup test and whether object trees are handled.
        /// </summary>
        private bool isAscendingOrder;

        /// <summary>
        /// Wires reader to parser: each metadata event is parsed, and the parser's frame-object and
        /// object-tree events feed the cache and object completion.
        /// </summary>
        public VideoObjectReader(IMetadataReader metadataReader)
        {
            this.metadataReader = metadataReader;
            this.metadataReader.OnMetadata += MetadataReader_OnMetadata;
            this.metadataParser = new MetadataParser();
            this.metadataParser.OnVideoFrameObject += MetadataParser_OnVideoFrameObject;
            this.metadataParser.OnVideoObjectTree += MetadataParser_OnVideoObjectTree;
            this.metadataParser.OnSimpleEvent += MetadataParser_OnSimpleEvent;
        }

        public async Task<SearchReport> StartAsync(SearchParameters searchParameters, Engine engine, IDbManager dbManager, CancellationToken ct = default(CancellationToken))
        {
            // These dictionaries fix which devices may appear in incoming metadata; a DeviceId
            // listed twice makes ToDictionary throw ArgumentException.
            metadataContents = searchParameters.DeviceParameters.ToDictionary(p => p.DeviceId, d => new MetadataContent());
            dataRanges = searchParameters.DeviceParameters.ToDictionary(p => p.DeviceId, d => new TimeRangeCollection());
            searchReport = new SearchReport(searchParameters.DeviceParameters.Select(d => d.Device));
            // Frames left over from a previous search would otherwise be merged into this one's
            // objects.
            frameCache.Clear();
            isAscendingOrder = searchParameters.AscendingOrder;

            // The reader returns the ranges it actually searched, keyed by device; metadata it
            // delivers through OnMetadata fills dataRanges and the frame cache.
            SearchedRangeCollection searchedRanges = await metadataReader.StartAsync(searchParameters, engine, dbManager, ct);

            // Add search and data ranges to the search report.
            foreach (KeyValuePair<DeviceId, TimeRangeCollection> kvp in searchedRanges)
            {
                DeviceId deviceId = kvp.Key;
                // Every device in the searched ranges must have a report, since the DeviceReports
                // indexer is used directly.
                searchReport.DeviceReports[deviceId].SearchedRanges = kvp.Value;
                searchReport.DeviceReports[deviceId].DataRanges = dataRanges[deviceId];
            }

            foreach (KeyValuePair<DeviceId, MetadataContent> metadataContent in metadataContents)
            {
                // One warning per device, giving the total error count and only the most recent
                // error text.
                if (metadataContent.Value.ErrorCount > 0)
                {
                    string deviceName = searchReport.DeviceReports[metadataContent.Key].DeviceName;
                    Log.Warn($"Parse errors ({metadataContent.Value.ErrorCount}) " + $"occurred for {deviceName}: {metadataContent.Value.LastError}");
                }
            }

            return searchReport;
        }

        private void MetadataReader_OnMetadata(object sender, MetadataEventArgs e)
        {
            // The chunk is parsed before any cleanup, and its result is added to the device's
            // running total at the end whether or not it held analytics.
            var content = metadataParser.Parse(e.Data, e.VmsUtcTime, e.Device, e.Cookie);
            DeviceId deviceId = new DeviceId(e.Device);

            // Chunks without analytics neither close old objects nor widen the data ranges.
            if (content.AnalyticsCount > 0)
            {
                CleanUpOldObjects(deviceId, e.VmsUtcTime, e.Cookie);
                // A ten second span is recorded on the side the search is moving toward: metadata
                // at 12:00:00 gives 12:00:00–12:00:10 ascending and 11:59:50–12:00:00 descending.
                dataRanges[deviceId].Add(isAscendingOrder ? new TimeRange(e.VmsUtcTime, e.VmsUtcTime.AddSeconds(10)) :
                                                            new TimeRange(e.VmsUtcTime.AddSeconds(-10), e.VmsUtcTime));
            }

            // The device must be one of the search's devices; otherwise the dictionary lookups
            // here and above throw KeyNotFoundException.
            metadataContents[deviceId] += content;
        }

        private void HandleNewFrameObject(FrameObject frameObject, Item device, string source)
        {
            // Objects are told apart by device, object id and source together, so the same id from
            // two sources forms two objects.
            var sourceObjectId = new SourceObjectId(new DeviceId(device), frameObject.ObjectId, source);

            if (frameCache.ContainsKey(sourceObjectId))
            {
                // A second frame with the same timestamp for an object is dropped, keeping one
                // frame per time in the track.
                if (!frameCache[sourceObjectId].Any(f => f.VmsUtcTime == frameObject.VmsUtcTime))
                {
                    frameCache[sourceObjectId].Add(frameObject);
                }
            }
            else
            {
                frameCache[sourceObjectId] = new List<FrameObject>() { frameObject };
            }
        }

        private void CleanUpOldObjects(DeviceId deviceId, DateTime vmsUtcTime, object cookie)
        {
            IEnumerable<SourceObjectId> objectIdsToBeRemoved;

            if (isAscendingOrder)
            {
                // Ascending: the list's last frame is the newest. With a last frame at 12:00:00,
                // metadata at 12:10:01 gives a difference of 10:01, over ten minutes, so the
                // object completes; metadata at 12:09:59 keeps it.
                objectIdsToBeRemoved = frameCache
                .Where(f => f.Key.DeviceId == deviceId)
                .Where(f => vmsUtcTime - f.Value.Last().VmsUtcTime > TimeSpan.FromMinutes(10))
                .Select(k => k.Key);
            }
            else
            {
                // When searching backwards, frames arrive newest first, so the oldest cached frame
                // is the last in the list. An object is closed once the incoming time is more
                // than 10 minutes before that frame.
                objectIdsToBeRemoved = frameCache
                .Where(f => f.Key.DeviceId == deviceId)
                .Where(f => vmsUtcTime - f.Value.Last().VmsUtcTime < TimeSpan.FromMinutes(-10))
                .Select(k => k.Key);
            }
            // The query is turned into a list first, so entries are removed from the cache only
            // after the query over it has finished enumerating.
            objectIdsToBeRemoved.ToList().ForEach(id => HandleCompleteObject(id, cookie));
        }

        private void HandleObjectTree(ObjectTree objectTree, Item device, string source, object cookie)
        {
            // Currently only handling 'new' object trees, i.e. deleted objects.
            if (!isAscendingOrder)
            {
                return;
            }
            // Deleted ids are collected first, then each is completed with the tree's device and
            // source; ids with no cached frames are ignored by HandleCompleteObject.
            List<ObjectId> deleteList = new List<ObjectId>();
            foreach (var o in objectTree.DeleteList)
            {
                deleteList.Add(o);
            }

            foreach (var o in deleteList)
            {
                HandleCompleteObject(new SourceObjectId(new DeviceId(device), o.Id, source), cookie);
            }
        }

        private void HandleCompleteObject(SourceObjectId sourceObjectId, object cookie)
        {
            // Objects with no cached frames are ignored, so a deletion after timeout cleanup or a
            // second deletion raises nothing.
            if (frameCache.ContainsKey(sourceObjectId))
            {
                DeviceReport deviceReport = searchReport.DeviceReports[sourceObjectId.DeviceId];
                // The device's object count rises before the removal below is attempted.
                deviceReport.ObjectCount++;

                List<FrameObject> objectFrames;

                if (frameCache.TryRemove(sourceObjectId, out objectFrames))
                {
                    VideoObject videoObject = CreateVideoObject(sourceObjectId, objectFrames, out ObjectAttribute objectAttributes);
                    // Attributes found on each object are OR-ed into the device report, so it ends
                    // up listing every attribute kind seen for that device.
                    deviceReport.DetectedObjectAttributes |= objectAttributes;

                    OnObjectsFound?.Invoke(this, new VideoObjectsFoundEventArgs(videoObject, cookie));
                }
            }
        }

        /// <summary>
        /// Summarises an object's frames into one VideoObject: time span, class type, colours,
        /// track of rectangles, bounding area of centres, distance travelled and the time of the
        /// best image. Frame lists are never empty here, since cache entries are created with one
        /// frame.
        /// </summary>
        private VideoObject CreateVideoObject(SourceObjectId id, List<FrameObject> objectFrames, out ObjectAttribute objectAttributes)
        {
            var classTypeCollection = new TypeCollection<ClassType>();
            var objectTypeCollection = new TypeCollection<ObjectType>();
            var vehicleTypeCollection = new TypeCollection<VehicleType>();
            var objectColorCollection = new TypeCollection<KnownColor>();
            var topsColorCollection = new TypeCollection<KnownColor>();
            var bottomsColorCollection = new TypeCollection<KnownColor>();

            // Start is always the earlier time: the first frame ascending, the last frame
            // descending, because the cache keeps arrival order.
            DateTime utcStartTime = isAscendingOrder ? objectFrames.First().VmsUtcTime : objectFrames.Last().VmsUtcTime;
            DateTime utcEndTime = isAscendingOrder ? objectFrames.Last().VmsUtcTime : objectFrames.First().VmsUtcTime;
            Sequence<Rectangle> rectangles = new Sequence<Rectangle>(utcStartTime);

            double distanceTravelled = 0;
            double maxObstructedObjectArea = 0;
            DateTime timeStampForBestObjectImage = new DateTime();

            // The first frame's transformation is used for every frame's bounding box below.
            Transformation previousTransform = objectFrames.First().Transformation;
            Rectangle currentRectangle = CreateRectangleFromBoundingBox(objectFrames.First().Appearance.Shape.BoundingBox, previousTransform);
            Rectangle objectArea = new Rectangle();
            // The object area begins as a zero-size rectangle at the first centre of gravity and
            // is widened by each frame's centre, so it bounds the path of centres, not the boxes
            // themselves.
            objectArea.Left = objectArea.Right = currentRectangle.CenterOfGravity.X;
            objectArea.Top = objectArea.Bottom = currentRectangle.CenterOfGravity.Y;
            Point lastCenterOfGravity = null;

            foreach (FrameObject frameObject in objectFrames)
            {
                Rectangle rectangle = CreateRectangleFromBoundingBox(frameObject.Appearance.Shape.BoundingBox, previousTransform);
                Class @class = frameObject.Appearance?.Class;

                // Extract the object type.
                if (@class?.Type != null)
                {
                    var objectType = @class.Type;
                    objectTypeCollection.Add(objectType.Name, objectType.Likelihood);
                }
                else if (@class?.ClassCandidate?.ClassType != null)
                {
                    var type = @class.ClassCandidate;
                    classTypeCollection.Add(type.ClassType, type?.Likelihood ?? 1.0);
                }

                // Extract the vehicle type.
                var vehicleInfo = frameObject.Appearance?.VehicleInfo;
                if (vehicleInfo?.Type?.Name != null)
                {
                    vehicleTypeCollection.Add(vehicleInfo.Type.Name, vehicleInfo.Type?.Likelihood ?? 1.0);
                }

                // Extract the colors.
                TryAddAnalyticsColorToKnownColorCollection(objectColorCollection, frameObject.Appearance?.Color);
                TryAddAnalyticsColorToKnownColorCollection(topsColorCollection, frameObject.Appearance?.HumanBody?.Clothing?.Tops?.Color);
                TryAddAnalyticsColorToKnownColorCollection(bottomsColorCollection, frameObject.Appearance?.HumanBody?.Clothing?.Bottoms?.Color);


                // Extract motion statistics for the tracking.
                if (lastCenterOfGravity != null)
                {
                    // Distance is the sum of straight-line steps between centres of successive
                    // frames in list order.
                    distanceTravelled += CalculateDistance(lastCenterOfGravity, rectangle.CenterOfGravity);
                }
                lastCenterOfGravity = rectangle.CenterOfGravity;

                // Add the rectangle of each frame to the sequence.
                rectangles.Add(frameObject.VmsUtcTime, rectangle);

                // Extend object area rectangle to include current object.
                if (rectangle.CenterOfGravity.X < objectArea.Left) objectArea.Left = rectangle.CenterOfGravity.X;
                if (rectangle.CenterOfGravity.Y < objectArea.Top) objectArea.Top = rectangle.CenterOfGravity.Y;
                if (rectangle.CenterOfGravity.X > objectArea.Right) objectArea.Right = rectangle.CenterOfGravity.X;
                if (rectangle.CenterOfGravity.Y > objectArea.Bottom) objectArea.Bottom = rectangle.CenterOfGravity.Y;

                // Extract the timestamp for the largest object.
                if (frameObject.VmsUtcTime < utcEndTime.AddSeconds(-1))
                {
                    // Only frames more than a second before the end time count, and the area must
                    // beat the previous best, which starts at zero. Frames at 10:00:00, 10:00:00.5
                    // and 10:00:01.2 give a cutoff of 10:00:00.2, so only the first is considered.
                    var objectAreaSize = rectangle.Width * rectangle.Height;
                    if (objectAreaSize > maxObstructedObjectArea)
                    {
                        maxObstructedObjectArea = objectAreaSize;
                        timeStampForBestObjectImage = frameObject.VmsUtcTime;
                    }
                }
            }

            // No frame qualified (too short a track or zero-size boxes), so the start time is used
            // instead.
            if (timeStampForBestObjectImage.Ticks == 0)
            {
                timeStampForBestObjectImage = utcStartTime;
            }

            // Conclude search result.
            ObjectTrackingInfo track = new ObjectTrackingInfo(objectArea, distanceTravelled, rectangles);

            ObjectClassType objectClassType = ObjectClassType.Unknown;
            objectAttributes = ObjectAttribute.None;
            // A known vehicle type is checked first and sets the class; object or class types then
            // add the attribute but set the class only if it is still Unknown.
            if (vehicleTypeCollection.Any(t => t != VehicleType.Unknown))
            {
                objectAttributes |= ObjectAttribute.VehicleType;
                objectClassType = GetObjectClassTypeFromVehicleTypeCollection(vehicleTypeCollection);
            }

            // Object types take precedence over class candidates; class candidates are consulted
            // only when no non-None object type was seen.
            if (objectTypeCollection.Any(t => t != ObjectType.None))
            {
                objectAttributes |= ObjectAttribute.ObjectType;

                if (objectClassType == ObjectClassType.Unknown)
                {
                    objectClassType = GetObjectClassTypeFromObjectTypeCollection(objectTypeCollection);
                }
            }
            else if (classTypeCollection.Any(t => t != ClassType.None))
            {
                objectAttributes |= ObjectAttribute.ObjectType;

                if (objectClassType == ObjectClassType.Unknown)
                {
                    objectClassType = GetObjectClassTypeFromClassTypeCollection(classTypeCollection);
                }
            }

            List<ColorDescriptor> colors = null;
            // A whole-object colour wins; clothing colours are used only without it, and then both
            // tops and bottoms get a descriptor. Without either, colors stays null.
            if (objectColorCollection.Any(c => c != KnownColor.Unknown))
            {
                objectAttributes |= ObjectAttribute.Color;
                colors = new List<ColorDescriptor>() { new ColorDescriptor(new SafeEnum<KnownColor>(objectColorCollection.GetBestGuess())) };
            }
            else if (topsColorCollection.Any(c => c != KnownColor.Unknown) || bottomsColorCollection.Any(c => c != KnownColor.Unknown))
            {
                objectAttributes |= ObjectAttribute.ClothingColor;
                colors = new List<ColorDescriptor>()
                {
                    new ColorDescriptor(new SafeEnum<KnownColor>(topsColorCollection.GetBestGuess())),
                    new ColorDescriptor(new SafeEnum<KnownColor>(bottomsColorCollection.GetBestGuess()))
                };
            }

            return new VideoObject(
                                    id,
                                    utcStartTime,
                                    utcEndTime,
                                    timeStampForBestObjectImage,
                                    new SafeEnum<ObjectClassType>(objectClassType),
                                    track,
                                    colors);
        }

        /// <summary>
        /// Only the first colour cluster of a descriptor counts, with weight 1 per frame, so
        /// colours are chosen by how many frames showed them.
        /// </summary>
        private bool TryAddAnalyticsColorToKnownColorCollection(TypeCollection<KnownColor> colorCollection, Telvonex.OptimizerCommon.Metadata.Analytics.ColorDescriptor colorDescriptor)
        {
            var clusterColor = colorDescriptor?.ColorClusters?.FirstOrDefault()?.Color;
            if (clusterColor != null)
            {
                colorCollection.Add(GetKnownColor(clusterColor), 1);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Maps a class candidate to the search's class type; values not listed give Unknown.
        /// </summary>
        private ObjectClassType GetObjectClassTypeFromClassTypeCollection(TypeCollection<ClassType> classTypeCollection)
        {
            // the type with the greatest accumulated likelihood is the best guess
            var bestClass = classTypeCollection.GetBestGuess();

            switch (bestClass)
            {
                case ClassType.Animal:
                    return ObjectClassType.Animal;
                case ClassType.Face:
                    return ObjectClassType.Face;
                case ClassType.Human:
                    return ObjectClassType.Human;
                // Both spellings of the class value give Vehicle.
                case ClassType.Vehical:
                case ClassType.Vehicle:
                    return ObjectClassType.Vehicle;
                case ClassType.Other:
                    return ObjectClassType.Other;
                default:
                    return ObjectClassType.Unknown;
            }
        }

        private ObjectClassType GetObjectClassTypeFromObjectTypeCollection(TypeCollection<ObjectType> objectTypeCollection)
        {
            // the type with the greatest accumulated likelihood is the best guess
            var bestType = objectTypeCollection.GetBestGuess();

            switch (bestType)
            {
                case ObjectType.Animal:
                    return ObjectClassType.Animal;
                case ObjectType.HumanFace:
                    return ObjectClassType.Face;
                case ObjectType.Human:
                    return ObjectClassType.Human;
                case ObjectType.Vehicle:
                    return ObjectClassType.Vehicle;
                case ObjectType.LicensePlate:
                    return ObjectClassType.LicensePlate;
                case ObjectType.Bicycle:
                // Both bicycle values give Bike, as do bicycle and motorcycle in the vehicle
                // mapping below.
                case ObjectType.Bike:
                    return ObjectClassType.Bike;
                default:
                    return ObjectClassType.Unknown;
            }
        }

        /// <summary>
        /// Maps a vehicle type to a specific class; any other best guess gives Unknown, which lets
        /// object or class types decide.
        /// </summary>
        private ObjectClassType GetObjectClassTypeFromVehicleTypeCollection(TypeCollection<VehicleType> vehicleTypeCollection)
        {
            // the type with the greatest accumulated likelihood is the best guess
            var bestType = vehicleTypeCollection.GetBestGuess();

            switch (bestType)
            {
                case VehicleType.Bus:
                    return ObjectClassType.Bus;
                case VehicleType.Car:
                    return ObjectClassType.Car;
                case VehicleType.Truck:
                    return ObjectClassType.Truck;
                case VehicleType.Bicycle:
                case VehicleType.Motorcycle:
                case VehicleType.Bike:
                    return ObjectClassType.Bike;
                case VehicleType.Unknown:
                default:
                    return ObjectClassType.Unknown;
            }
        }

        private KnownColor GetKnownColor(Telvonex.OptimizerCommon.Metadata.Analytics.Color color)
        {
            // Only exact RGB values give a named colour; any other value is Gray if all three
            // components are equal, else Unknown.
            switch (color.ToRgbHexValue())
            {
                case 0x000000:
                    return KnownColor.Black;
                case 0xFFFFFF:
                    return KnownColor.White;
                case 0xFF0000:
                    return KnownColor.Red;
                case 0x0000FF:
                    return KnownColor.Blue;
                case 0x008000:
                    return KnownColor.Green;
                case 0xFFFF00:
                    return KnownColor.Yellow;
                case 0xF5F5DC:
                    return KnownColor.Beige;
                default:
                    if (color.X == color.Y && color.X == color.Z)
                    {
                        return KnownColor.Gray;
                    }
                    return KnownColor.Unknown;
            }
        }

        /// <summary>
        /// Optionally translates then scales the box per axis, then maps -1..1 onto 0..1 with the
        /// vertical axis flipped.
        /// </summary>
        private Rectangle CreateRectangleFromBoundingBox(Telvonex.OptimizerCommon.Metadata.Analytics.Rectangle boundingBox, Transformation transformation = null)
        {
            if (transformation != null)
            {
                boundingBox = new Telvonex.OptimizerCommon.Metadata.Analytics.Rectangle()
                {
                    Left = (boundingBox.Left + transformation.Translate.X) * transformation.Scale.X,
                    Top = (boundingBox.Top + transformation.Translate.Y) * transformation.Scale.Y,
                    Right = (boundingBox.Right + transformation.Translate.X) * transformation.Scale.X,
                    Bottom = (boundingBox.Bottom + transformation.Translate.Y) * transformation.Scale.Y
                };
            }
            // x' = (x + 1) / 2 and y' = (1 - y) / 2, so left -1 goes to 0, right 1 to 1, top 1 to
            // 0 and bottom -1 to 1; a left of 0.2 with translate 0.1 and scale 2 becomes 0.6 and
            // then 0.8.
            return new Rectangle(
                                    (boundingBox.Left + 1) / 2,
                                    (boundingBox.Top - 1) / -2,
                                    (boundingBox.Right + 1) / 2,
                                    (boundingBox.Bottom - 1) / -2);
        }

        /// <summary>
        /// Euclidean distance between two points in the 0..1 coordinates produced above.
        /// </summary>
        private double CalculateDistance(Point p1, Point p2)
        {
            var d = new Telvonex.OptimizerCommon.Metadata.Analytics.Vector(p2.X - p1.X, p2.Y - p1.Y);
            return Math.Sqrt((d.X * d.X) + (d.Y * d.Y));
        }

        private void MetadataParser_OnVideoFrameObject(object sender, VideoFrameObjectEventArgs e)
        {
            HandleNewFrameObject(e.FrameObject, e.Device, e.Source);
        }

        private void MetadataParser_OnVideoObjectTree(object sender, VideoObjectTreeEventArgs e)
        {
            HandleObjectTree(e.ObjectTree, e.Device, e.Source, e.Cookie);
        }

        /// <summary>
        /// Simple events are received but have no effect on objects or the report.
        /// </summary>
        private void MetadataParser_OnSimpleEvent(object sender, SimpleEventDataEventArgs e)
        {
        }
    }

    /// <summary>
    /// Carries found objects and the cookie passed in with the metadata or object tree that
    /// completed them.
    /// </summary>
    internal class VideoObjectsFoundEventArgs : EventArgs
    {
        public IEnumerable<VideoObject> VideoObjects { get; }
        public object Cookie { get; }

        public VideoObjectsFoundEventArgs(IEnumerable<VideoObject> videoObjects, object cookie)
        {
            this.VideoObjects = videoObjects;
            this.Cookie = cookie;
        }

        /// <summary>
        /// Wraps one object in a single-element list, which is the form HandleCompleteObject uses.
        /// </summary>
        public VideoObjectsFoundEventArgs(VideoObject videoObject, object cookie)
        {
            this.VideoObjects = new List<VideoObject>() { videoObject };
            this.Cookie = cookie;
        }
    }
}
