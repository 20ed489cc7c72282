using System;

namespace ForensicSearchCommon.Models
{
    /// <summary>
    /// Camera data from the plugin sides engine
    /// </summary>
    public class CameraDataObject
    {
        /// <summary>
        /// ID and CameraId are separate values; CameraId is the Guid that VideoObject.CameraId also
        /// uses.
        /// </summary>
        public int ID { get; set; }
        public Guid CameraId { get; set; }
        public DateTime LastReadTimestamp { get; set; }
        public int Attributes { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
