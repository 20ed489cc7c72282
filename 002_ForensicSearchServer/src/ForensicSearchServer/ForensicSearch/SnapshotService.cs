/*
 * Fetches video thumbnails for a batch of detected objects and crops each one around the object's
 * bounding box into a JPEG. GetSnapshotsAsync adds one timestamp range per object to a single
 * thumbnail query, tagging each range with the object's integer ID packed into a GUID by Int2Guid.
 * It runs the query once and maps each returned row back to its object with Guid2Int. Each matched
 * image goes through CropBitmap, which uses CreateCropRectangle to pick a region with the frame's
 * aspect ratio, then CreateCroppedImage and BitmapToJpeg to encode it. Cancellation, a result
 * without valid data and any exception all yield null instead of a list.
 */
namespace ForensicSearchServer.ForensicSearch
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ForensicSearchCommon.Models;
    using Genetec.Sdk;
    using Genetec.Sdk.Queries.Video;
    using SDKHelper;
    using Telvonex.LoggerRegistryConfig;

    /// <summary>
    /// Service for retrieving and processing video snapshots from Genetec SDK
    /// </summary>
    internal partial class SnapshotService : ISnapshotService
    {
        /// <summary>
        /// Width requested for each thumbnail in AddTimestampRange; the crop below works on
        /// whatever pixel size the returned image actually has.
        /// </summary>
        private const int ThumbnailWidth = 800;
        private const int ReadTimeoutMilliseconds = 120000; // 120 seconds
        // Optimized timeout values to prevent large queries from hanging
        private const int QueryTimeoutMilliseconds = 100000; // 100 seconds, should be less than ReadTimeoutMilliseconds

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotService"/> class
        /// </summary>
        public SnapshotService()
        {
        }

        /// <summary>
        /// Retrieves snapshots for the specified video objects
        /// </summary>
        /// <param name="engine">The Genetec SDK engine instance</param>
        /// <param name="objectList">List of snapshots to retrieve</param>
        /// <param name="endTime">End time offset in milliseconds</param>
        /// <param name="cts">Cancellation token source</param>
        /// <returns>List of image data or null if cancelled</returns>
        public async Task<List<ImageData>> GetSnapshotsAsync(IEngine engine, List<Snapshot> objectList, int endTime, CancellationTokenSource cts)
        {
            // Every exception, from building the query, awaiting it or reading rows, is logged and
            // turned into null, so a caller can't tell a failure from a cancellation.
            try
            {
                var jpegList = new List<ImageData>();

                // The `as` cast gives null if the report query isn't a VideoThumbnailQuery; the
                // method then skips all work and returns an empty list, not null.
                var query = engine.ReportManager.CreateReportQuery(ReportType.VideoThumbnail) as VideoThumbnailQuery;
                if (query != null)
                {
                    // Set a reasonable timeout to prevent the query from hanging indefinitely
                    // Use a value less than ReadTimeoutMilliseconds to ensure it completes before the read times out
                    query.QueryTimeout = QueryTimeoutMilliseconds;

                    foreach (var i in objectList)
                    {
                        // The range runs from HighlightTime to HighlightTime plus endTime
                        // milliseconds. The last argument is the context GUID that comes back in
                        // each row, which lets the loop below find the object again; for example,
                        // ID 5 becomes 00000005-0000-0000-0000-000000000000.
                        query.AddTimestampRange(i.CameraId, i.HighlightTime, i.HighlightTime.AddMilliseconds(endTime), 1, ThumbnailWidth, Int2Guid(i.ID));
                    }

                    // FromAsync wraps the Begin/End pair so the query can be awaited. The
                    // cancellation token is not passed in, so a cancel only takes effect once the
                    // query has finished.
                    var eventArgs = await Task.Factory.FromAsync(query.BeginQuery, query.EndQuery, null);

                    // The token is checked only here: a cancel requested while the query ran
                    // discards every row and returns null.
                    if (!cts.Token.IsCancellationRequested && eventArgs.HasValidData())
                    {
                        foreach (DataRow row in eventArgs.Data.Rows)
                        {
                            // A DBNull in this column gives null, so only that row is skipped.
                            var image = row["Thumbnail"] as byte[];
                            if (image != null && image.Length > 0)
                            {
                                var context = (Guid)row["Context"];
                                var contextToInt = Guid2Int(context);
                                // Linear search per row; if objectList holds duplicate IDs, the
                                // first one wins.
                                var video = objectList.Where(i => i.ID == contextToInt).FirstOrDefault();
                                if (video != null)
                                {
                                    // Keeps only the first thumbnail per object ID and ignores
                                    // later rows for the same object. If CropBitmap returns null,
                                    // an ImageData with a null image is still added.
                                    if (!jpegList.Any(i => i.DatabaseId == video.ID))
                                    {
                                        jpegList.Add(new ImageData(video.ID, CropBitmap(image, video)));
                                    }
                                }
                                else
                                {
                                    Log.Debug("video == null");
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Debug("RETURN NULL");
                        return null;
                    }
                }

                return jpegList;
            }
            catch (Exception ex)
            {
                Log.Debug("GetSnapshotsAsync " + ex);
                return null;
            }
        }

        /// <summary>
        /// Converts integer object ID to GUID format
        /// </summary>
        /// <param name="value">Integer value to convert</param>
        /// <returns>GUID representation</returns>
        private Guid Int2Guid(int value)
        {
            // Copies the four bytes of the int into the first four GUID bytes and leaves the other
            // twelve zero, so Guid2Int can read the value back exactly.
            var bytes = new byte[16];
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            return new Guid(bytes);
        }

        /// <summary>
        /// Converts GUID back to integer object ID
        /// </summary>
        /// <param name="value">GUID to convert</param>
        /// <returns>Integer representation</returns>
        private int Guid2Int(Guid value)
        {
            // Reads the first four GUID bytes as an int; this reverses Int2Guid for any int,
            // negatives included, because the bytes are copied verbatim.
            return BitConverter.ToInt32(value.ToByteArray(), 0);
        }

        /// <summary>
        /// Crops a bitmap based on the highlight bounding rectangle
        /// </summary>
        /// <param name="image">Original image bytes</param>
        /// <param name="videoObject">Video object containing bounding rect info</param>
        /// <returns>Cropped image bytes or null if processing fails</returns>
        private byte[] CropBitmap(byte[] image, Snapshot videoObject)
        {
            // An empty or missing image yields null without trying to decode it.
            if (image == null || image.Length == 0)
            {
                return null;
            }

            try
            {
                var highlightBoundingRect = videoObject.HighlightBoundingRect;
                // The center is in the rectangle's own units; for example, Left 0.4 and Width 0.2
                // give centerX 0.5, which CreateCropRectangle scales by the pixel width.
                var centerX = highlightBoundingRect.Left + highlightBoundingRect.Width / 2;
                var centerY = highlightBoundingRect.Top + highlightBoundingRect.Height / 2;

                // GDI+ needs the source stream to stay open for the bitmap's lifetime. Both using
                // declarations dispose at method exit, after the cropped JPEG has been produced.
                using var memoryStream = new MemoryStream(image);
                using var sourceBitmap = new Bitmap(memoryStream);
                
                // Height comes before width in this call, matching the parameter order of
                // CreateCropRectangle.
                var cropRect = CreateCropRectangle(sourceBitmap.Height, sourceBitmap.Width, centerX, centerY, 
                    highlightBoundingRect.Width, highlightBoundingRect.Height);
                
                return CreateCroppedImage(sourceBitmap, cropRect);
            }
            catch (Exception ex)
            {
                // Decode errors, GDI+ errors or an invalid crop size (such as zero width) end up
                // here and give null for this object only.
                Log.Debug($"CropBitmap exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Creates a cropped image from the source bitmap
        /// </summary>
        /// <param name="sourceBitmap">Original bitmap</param>
        /// <param name="cropRect">Rectangle to crop</param>
        /// <returns>Cropped image bytes</returns>
        private byte[] CreateCroppedImage(Bitmap sourceBitmap, Rectangle cropRect)
        {
            // The target is sized exactly to the crop rectangle; a zero or negative size throws,
            // and CropBitmap catches it.
            using var croppedBitmap = new Bitmap(cropRect.Width, cropRect.Height);
            using var graphics = Graphics.FromImage(croppedBitmap);
            
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            
            // Copies the cropRect region of the source to (0,0) at one-to-one pixel scale, so no
            // resizing happens here.
            graphics.DrawImage(sourceBitmap, 0, 0, cropRect, GraphicsUnit.Pixel);
            
            return BitmapToJpeg(croppedBitmap);
        }

        /// <summary>
        /// Creates a crop rectangle ensuring it stays within image bounds
        /// </summary>
        /// <param name="height">Image height</param>
        /// <param name="width">Image width</param>
        /// <param name="centerX">Center X coordinate (normalized 0-1)</param>
        /// <param name="centerY">Center Y coordinate (normalized 0-1)</param>
        /// <param name="highlightBoundingRectWidth">Bounding rect width (normalized 0-1)</param>
        /// <param name="highlightBoundingRectHeight">Bounding rect height (normalized 0-1)</param>
        /// <returns>Crop rectangle</returns>
        private Rectangle CreateCropRectangle(int height, int width, double centerX, double centerY, 
            double highlightBoundingRectWidth, double highlightBoundingRectHeight)
        {
            // Pixel size of the object's box, used only to decide which side is dominant.
            var userPercentSelectionRectHeight = height * highlightBoundingRectHeight;
            var userPercentSelectionRectWidth = width * highlightBoundingRectWidth;

            double bbWidth;  // Bounding box width
            double bbHeight; // Bounding box height
            double aspectRatio = (double)width / height;  // Aspect ratio of the original image
            
            // The larger pixel side is enlarged by 20% and the other side is derived from the
            // frame's aspect ratio. Example: on a 1920x1080 frame, a box of 0.1x0.3 is 192x324 px,
            // so height dominates: bbHeight = 388.8 and bbWidth = 691.2.
            if (userPercentSelectionRectWidth > userPercentSelectionRectHeight)
            {
                // Width is dominant
                bbWidth = highlightBoundingRectWidth * width * 1.2;
                bbHeight = bbWidth / aspectRatio;
            }
            else
            {
                // Height is dominant
                bbHeight = highlightBoundingRectHeight * height * 1.2;
                bbWidth = bbHeight * aspectRatio;
            }

            // The int casts truncate toward zero. For a centered 1920x1080 case this gives
            // 614..1305 by 345..734, so a side can be one pixel shorter than bb.
            var minHeight = (int)(centerY * height - bbHeight / 2);
            var maxHeight = (int)(centerY * height + bbHeight / 2);

            var minWidth = (int)(centerX * width - bbWidth / 2);
            var maxWidth = (int)(centerX * width + bbWidth / 2);
            
            // IMPORTANT: Ensuring the image stays within bounds after cropping
            if (maxWidth > width)
            {
                maxWidth = width;
                minWidth = (int)(width - bbWidth);
            }

            // Runs after the right check, so when bbWidth exceeds the image width both fire. The
            // left one wins: the crop then starts at 0 and is (int)bbWidth wide.
            if (minWidth < 0)
            {
                maxWidth = (int)bbWidth;
                minWidth = 0;
            }

            // The vertical telvonex follows the same rule: slide up on bottom overflow, then reset to
            // 0 on top overflow, with the top check taking precedence.
            if (maxHeight > height)
            {
                maxHeight = height;
                minHeight = (int)(height - bbHeight);
            }

            if (minHeight < 0)
            {
                maxHeight = (int)bbHeight;
                minHeight = 0;
            }

            return new Rectangle(minWidth, minHeight, maxWidth - minWidth, maxHeight - minHeight);
        }

        /// <summary>
        /// Converts a bitmap to JPEG byte array
        /// </summary>
        /// <param name="bitmap">Bitmap to convert</param>
        /// <returns>JPEG byte array</returns>
        private byte[] BitmapToJpeg(Bitmap bitmap)
        {
            // Saved with the default JPEG encoder settings, since no quality parameters are
            // passed.
            using var ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Jpeg);
            return ms.ToArray();
        }
    }
}
