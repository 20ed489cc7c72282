using System;

namespace ForensicSearchServer.Persistence.Models
{
    /// <summary>
    /// One row per camera holding the point up to which its objects have been read.
    /// </summary>
    public class CameraDataObjectModel : DbModel
    {
        #region Properties

        public Guid CameraId { get; set; }

        public DateTime LastReadTimestamp { get; set; }

        public int Attributes { get; set; }

        #endregion
    }
}
