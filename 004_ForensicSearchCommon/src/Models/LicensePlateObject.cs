/*
 * Holds one license-plate detection as a snapshot, adding the plate text and a separate TimeStamp
 * kept apart from HighlightTime.
 */
using System;
using System.Diagnostics.Contracts;
using System.Drawing;


namespace ForensicSearchCommon.Models
{
    public class LicensePlateObject : ISnapshot
    {
        public int ID { get; set; }
        public Guid CameraId { get; set; }
        public string LicensePlate { get; set; }
        /// <summary>
        /// Defaults to a 1-by-1 rectangle at the origin when no bounds are assigned.
        /// </summary>
        public RectangleF HighlightBoundingRect { get; set; } = new RectangleF(0, 0, 1, 1);
        public DateTime HighlightTime { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
