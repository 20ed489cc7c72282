/*
 * Holds one detected object row as the plugin side engine reports it: identity, camera, object
 * type, tracked times, highlight box, motion and colors. It has no behavior, and every property is
 * a plain auto-property.
 */
using System;
using System.Drawing;

namespace ForensicSearchCommon.Models
{
    /// <summary>
    /// Object type table from the plugin side engine
    /// </summary>
    public class VideoObject
    {
        public int ID { get; set; }
        public int ObjectId { get; set; }
        public string SourceId { get; set; }
        public Guid CameraId { get; set; }
        public DateTime HighlightTime { get; set; }
        public int MainObjectType { get; set; }
        public float HighlightBoundingRectLeft { get; set; }
        public float HighlightBoundingRectTop { get; set; }
        public float HighlightBoundingRectWidth { get; set; }
        public float HighlightBoundingRectHeight { get; set; }
        /// <summary>
        /// Not derived from the four float fields above, and setting one never updates the other,
        /// so both must be filled.
        /// </summary>
        public RectangleF HighlightBoundingRect { get; set; }
        public float TravelDistance { get; set; }
        public DateTime BornTime { get; set; }
        public DateTime DeathTime { get; set; }
        public float InnerHabitatWidth { get; set; }
        public float InnerHabitatHeight { get; set; }
        public byte[] MotionMask32 { get; set; }
        public DateTime TimeStamp { get; set; }
        public int PrimaryColor { get; set; }
        public int SecondaryColor { get; set; }
    }
}
