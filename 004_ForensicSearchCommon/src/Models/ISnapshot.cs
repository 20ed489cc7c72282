/*
 * Declares the shared snapshot shape: a numeric ID, the source camera, a highlight time and a
 * highlight rectangle.
 */
using System;
using System.Diagnostics.Contracts;
using System.Drawing;

namespace ForensicSearchCommon.Models
{
    public interface ISnapshot
    {
        int ID { get; set; }

        Guid CameraId { get; set; }

        DateTime HighlightTime { get; set; }

        RectangleF HighlightBoundingRect { get; set; }
    }
}
