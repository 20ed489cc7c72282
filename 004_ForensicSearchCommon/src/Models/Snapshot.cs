/*
 * A plain class with the four snapshot fields, into which the converter copies any ISnapshot
 * implementation.
 */
using System;
using System.Diagnostics.Contracts;
using System.Drawing;


namespace ForensicSearchCommon.Models
{
    public class Snapshot
    {
        public int ID { get; set; }

        public Guid CameraId { get; set; }

        public DateTime HighlightTime { get; set; }

        public RectangleF HighlightBoundingRect { get; set; }
    }
}
