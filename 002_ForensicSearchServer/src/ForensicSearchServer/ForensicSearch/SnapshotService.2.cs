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
using ForensicSearchCommunication.Models.ServerClient;
using ForensicSearchServer.Persistence.Helpers;
using ForensicSearchServer.Reports;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.Video;

namespace ForensicSearchServer.ForensicSearch
{
    internal class SnapshotService : ISnapshotService
    {
        public SnapshotService() { }

        /// <summary>
        /// Queries one thumbnail per object in a single batch and crops each to a JPEG around the
        /// object's highlight box. Returns null when the query fails or throws, and an empty list
        /// when the engine gives no thumbnail query; otherwise at most one image per object ID.
        /// </summary>
        public async Task<List<ImageData>> GetSnapshotsAsync(IEngine engine, List<VideoObject> objectList, int timeout, CancellationTokenSource cts)
        {
            try
            {
                var jpegList = new List<ImageData>();
                var ctsReadTimeout = new CancellationTokenSource();

                ctsReadTimeout = new CancellationTokenSource();
                ctsReadTimeout.CancelAfter(120 * 1000);

                if (engine.ReportManager.CreateReportQuery(ReportType.VideoThumbnail) is VideoThumbnailQuery query)
                {
                    query.QueryTimeout = 100000;

                    int count = 0;

                    foreach (var item in objectList)
                    {
                        // Each range runs from the highlight time to timeout milliseconds later.
                        // The object ID is packed into the range context so each returned row can
                        // be traced back to its object.
                        query.AddTimestampRange(item.CameraId, item.HighlightTime, item.HighlightTime.AddMilliseconds(timeout),
                            1, 800, Int2Guid(item.ID));
                        count += 1;
                    }

                    // Wraps the SDK's Begin/End query pair in a task; the query timeout set above
                    // bounds how long this await can take.
                    var args = await Task<QueryCompletedEventArgs>.Factory.FromAsync(query.BeginQuery, query.EndQuery, null);

                    // Rows are read only when the caller has not cancelled and the query reports
                    // success.
                    if (!cts.Token.IsCancellationRequested && args != null && args.Success)
                    {
                        foreach (DataRow row in args.Data.Rows)
                        {
                            var picture = (byte[])row["Thumbnail"];
                            // Rows without thumbnail bytes are skipped, so an object can end up
                            // with no image.
                            if (picture == null || picture.Length == 0)
                                continue;

                            var context = (Guid)row["Context"];
                            // Reverses Int2Guid; only the first four bytes of the context carry
                            // the ID.
                            var intGuid = Guid2Int(context);

                            var video = objectList.Where(i => i.ID == intGuid).FirstOrDefault();

                            if (video != null)
                            {
                                // The query may return several thumbnails for one object; only the
                                // first usable one is kept.
                                if (!jpegList.Any(i => i.DatabaseId == video.ID))
                                {
                                    // CropBitmap returns null on failure, so an ImageData may
                                    // carry null bytes.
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
                        // ctsReadTimeout is cancelled only by its 120-second timer, so this branch
                        // tells a slow query apart from a failed or cancelled one. A slow query
                        // still returns the empty list rather than null.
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
                Log.Debug("GetSnapshotsAsync " + ex?.ToString());
                return null;
            }
        }

        /// <summary>
        /// Puts the four little-endian bytes of the int at the start of an otherwise zero Guid,
        /// e.g. 5 gives 00000005-0000-0000-0000-000000000000.
        /// </summary>
        private Guid Int2Guid(int value)
        {
            var guid = new byte[16];
            BitConverter.GetBytes(value).CopyTo(guid, 0);
            return new Guid(guid);
        }

        private int Guid2Int(Guid value)
        {
            return BitConverter.ToInt32(value.ToByteArray(), 0);
        }

        /// <summary>
        /// Returns a JPEG of the area around the object's bounding box, or null when the input is
        /// empty or cannot be decoded.
        /// </summary>
        private byte[] CropBitmap (byte[] image, VideoObject videoObject)
        {
            try
            {
                if (image.Length == 0)
                    return null;

                // Bounding box values are fractions of the frame, so the centre is also a fraction
                // from 0 to 1.
                var centerX = videoObject.HighlightBoundingRectLeft + videoObject.HighlightBoundingRectWidth / 2f;
                var centerY = videoObject.HighlightBoundingRectTop + videoObject.HighlightBoundingRectHeight / 2f;

                using (var ms = new MemoryStream(image))
                {
                    var sourceBitmap = new Bitmap(ms);
                    var cropArea = CreateCropRectangle(sourceBitmap.Height, sourceBitmap.Width, centerX, centerY,
                        videoObject.HighlightBoundingRectWidth, videoObject.HighlightBoundingRectHeight);

                    var nBitmap = new Bitmap(cropArea.Width, cropArea.Height);
                    Graphics g = Graphics.FromImage(nBitmap);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.DrawImage(sourceBitmap, 0, 0, cropArea, GraphicsUnit.Pixel);
                    return BitmapToJpeg(nBitmap);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("exception " + ex?.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds a crop 20% larger than the box's larger pixel side, with the frame's aspect
        /// ratio. Example: in a 1920x1080 frame, a box 0.1 wide and 0.3 tall is 192 by 324 px, so
        /// the crop is 388.8 px tall and 691.2 px wide.
        /// </summary>
        private Rectangle CreateCropRectangle(int height, int width, double centerX, double centerY,
            double highlightBoundingRectWidth, double highlightBoundingRectHeight)
        {
            // Despite its name, this is the box height in pixels.
            var boundingRectArea = height * highlightBoundingRectHeight;
            var boundingRectWidth = width * highlightBoundingRectWidth;

            double cropHeight;
            double cropWidth;

            var ratio = width / (double)height;

            if (boundingRectWidth > boundingRectArea)
            {
                cropWidth = highlightBoundingRectWidth * width * 1.2;
                cropHeight = cropWidth / ratio;
            }
            else
            {
                cropHeight = highlightBoundingRectHeight * height * 1.2;
                cropWidth = cropHeight * ratio;
            }

            int top = (int)(centerY * height - cropHeight / 2);
            int bottom = (int)(centerY * height + cropHeight / 2);
            int left = (int)(centerX * width - cropWidth / 2);
            int right = (int)(centerX * width + cropWidth / 2);

            // A crop that runs past an edge is shifted back inside the frame at the same size. If
            // the crop is larger than the frame, the later checks pin it to the origin and it can
            // still extend past the far edge.
            if (right > width)
            {
                right = width;
                left = (int)(width - cropWidth);
            }

            if (left < 0)
            {
                right = (int)cropWidth;
                left = 0;
            }

            if (bottom > height)
            {
                bottom = height;
                top = (int)(height - cropHeight);
            }

            if (top < 0)
            {
                bottom = (int)cropHeight;
                top = 0;
            }

            return new Rectangle(left, top, right - left, bottom - top);
        }

        private byte[] BitmapToJpeg(Bitmap bitmap)
        {
            // Round-trips through an in-memory image before encoding to JPEG.
            using (var img = Image.FromStream(new MemoryStream(bitmap.ToByteArray())))
            {
                var memoryStream = new MemoryStream();
                img.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                return memoryStream.ToArray();
            }
        }
    }
}
