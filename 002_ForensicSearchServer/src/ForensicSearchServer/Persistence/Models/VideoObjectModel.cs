/*
 * Row of the VideoObjectModel table describing one detected object: its camera, highlight time and
 * bounding box, lifetime, size, motion mask and colors.
 */
using ForensicSearchServer.Persistence.Models;
using System;

namespace ForensicSearchServer.Persistence.Models
{
    public class VideoObjectModel: DbModel
    {
        public int ObjectId { get; set; }
        public string SourceId { get; set; }
        public Guid CameraId { get; set; }
        public DateTime HighlightTime { get; set; }
        public int MainObjectType { get; set; }
        /// <summary>
        /// The four highlight box floats are read together by the video search mapper, which builds
        /// a RectangleF from them in the order left, top, width, height.
        /// </summary>
        public float HighlightBoundingRectLeft { get; set; }
        public float HighlightBoundingRectTop { get; set; }
        public float HighlightBoundingRectWidth { get; set; }
        public float HighlightBoundingRectHeight { get; set; }
        public float TravelDistance { get; set; }
        public DateTime BornTime { get; set; }
        public DateTime DeathTime { get; set; }
        public float InnerHabitatWidth { get; set; }
        public float InnerHabitatHeight { get; set; }
        public Byte[] MotionMask32 { get; set; }
        /// <summary>
        /// DbManager.AddVideoObject sets this to 1 on every insert.
        /// </summary>
        public int Version { get; set; }
        public int PrimaryColor { get; set; }
        public int SecondaryColor { get; set; }
    }
}
