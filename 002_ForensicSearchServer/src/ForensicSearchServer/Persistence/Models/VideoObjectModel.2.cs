using System;

namespace ForensicSearchServer.Persistence.Models
{

    /// <summary>
    /// A detected object stored for forensic search; the search filters on HighlightTime, CameraId,
    /// MainObjectType and the colors.
    /// </summary>
    public class VideoObjectModel : DbModel
    {
        #region Public Properties

        public int ObjectId { get; set; }

        public string SourceId { get; set; }

        public Guid CameraId { get; set; }

        public DateTime HighlightTime { get; set; }

        public int MainObjectType { get; set; }

        public float HighlightBoundingRectLeft { get; set; }

        public float HighlightBoundingRectTop { get; set; }

        public float HighlightBoundingRectWidth { get; set; }

        public float HighlightBoundingRectHeight { get; set; }

        public float TravelDistance { get; set; }

        public DateTime BornTime { get; set; }

        public DateTime DeathTime { get; set; }

        public float InnerHabitatWidth { get; set; }

        public float InnerHabitatHeight { get; set; }

        public byte[] MotionMask32 { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// Nullable in the database but not here, so a NULL column cannot be represented by this
        /// property.
        /// </summary>
        public int PrimaryColor { get; set; }

        public int SecondaryColor { get; set; }

        #endregion
    }
}
