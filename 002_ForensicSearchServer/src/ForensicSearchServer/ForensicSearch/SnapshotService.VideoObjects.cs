/*
 * Fetches one thumbnail per video object through a single SDK video-thumbnail report query and
 * crops each one around the object's highlight box. Each object's integer ID is carried through
 * the query as a Guid context, so returned rows can be matched back to their object. The result
 * may be a list of images (possibly empty), or null when the query fails without the read timeout
 * having elapsed or when anything throws. CropBitmap decodes the JPEG bytes and hands the bitmap
 * to the crop helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using Telvonex.SearchAgents.ForensicSearch;
using ForensicSearchCommon.Models;
using ForensicSearchServer.Persistence.Helpers;
using ForensicSearchServer.Reports;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.Video;

namespace ForensicSearchServer.ForensicSearch
{
    internal partial class SnapshotService
    {
        public async Task<List<ImageData>> GetSnapshotsAsync(IEngine engine, List<VideoObject> objectList, int timeout, CancellationTokenSource cts)
        {
            try
            {
                var jpegList = new List<ImageData>();
                // ctsReadTimeout is never passed to the query. It serves only as a timer that is
                // checked afterwards to tell a slow query apart from a failed one.
                var ctsReadTimeout = new CancellationTokenSource();
                ctsReadTimeout.CancelAfter(ReadTimeoutMilliseconds);

                // If the engine does not return a VideoThumbnailQuery, no query runs and an empty
                // list is returned.
                if (engine.ReportManager.CreateReportQuery(ReportType.VideoThumbnail) is VideoThumbnailQuery query)
                {
                    query.QueryTimeout = QueryTimeoutMilliseconds;

                    foreach (var item in objectList)
                    {
                        // The window runs from HighlightTime to HighlightTime plus timeout
                        // milliseconds and requests one thumbnail at ThumbnailWidth.
                        // Int2Guid(item.ID) is the context that comes back on each row.
                        query.AddTimestampRange(item.CameraId, item.HighlightTime, item.HighlightTime.AddMilliseconds(timeout),
                            1, ThumbnailWidth, Int2Guid(item.ID));
                    }

                    // Adapts the SDK's Begin/End pair into an awaitable task.
                    var args = await Task<QueryCompletedEventArgs>.Factory.FromAsync(query.BeginQuery, query.EndQuery, null);

                    if (!cts.Token.IsCancellationRequested && args != null && args.Success)
                    {
                        foreach (DataRow row in args.Data.Rows)
                        {
                            var picture = row["Thumbnail"] as byte[];
                            // Rows without thumbnail bytes (null, DBNull or empty) are skipped, so
                            // an object can end up with no image.
                            if (picture == null || picture.Length == 0)
                                continue;

                            var context = (Guid)row["Context"];
                            // Reverses Int2Guid to recover the object ID. A missing or non-Guid
                            // context throws here, and the catch then returns null for the whole
                            // batch.
                            var intGuid = Guid2Int(context);

                            var video = objectList.Where(i => i.ID == intGuid).FirstOrDefault();

                            if (video != null)
                            {
                                // Only the first thumbnail for each ID is kept, so repeated rows
                                // for the same object are ignored.
                                if (!jpegList.Any(i => i.DatabaseId == video.ID))
                                {
                                    jpegList.Add(new ImageData(video.ID, CropBitmap(picture, video)));
                                }
                            }
                            else
                            {
                                Log.Debug("video == null");
                            }
                        }
                    }
                    else
                    {
                        // When the read timeout has elapsed, this falls through and returns the
                        // list, which is empty here. Any other failure or cancellation returns
                        // null.
                        if (ctsReadTimeout.IsCancellationRequested)
                        {
                            Log.Debug("Image query timed out, retry later");
                        }
                        else
                        {
                            Log.Debug("RETURN NULL");
                            return null;
                        }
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
        /// Returns null for empty or undecodable bytes, so the stored ImageData can carry null
        /// image data.
        /// </summary>
        private byte[] CropBitmap(byte[] image, VideoObject videoObject)
        {
            try
            {
                if (image.Length == 0)
                    return null;

                // Dividing by 2f keeps half-pixel centres. For example, Left 100 and Width 51 give
                // a centerX of 125.5.
                var centerX = videoObject.HighlightBoundingRectLeft + videoObject.HighlightBoundingRectWidth / 2f;
                var centerY = videoObject.HighlightBoundingRectTop + videoObject.HighlightBoundingRectHeight / 2f;

                using (var ms = new MemoryStream(image))
                {
                    using var sourceBitmap = new Bitmap(ms);
                    // The helper takes the height before the width.
                    var cropArea = CreateCropRectangle(sourceBitmap.Height, sourceBitmap.Width, centerX, centerY,
                        videoObject.HighlightBoundingRectWidth, videoObject.HighlightBoundingRectHeight);

                    return CreateCroppedImage(sourceBitmap, cropArea);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("exception " + ex);
                return null;
            }
        }
    }
}
