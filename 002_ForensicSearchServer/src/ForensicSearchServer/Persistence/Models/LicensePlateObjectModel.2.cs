using System;

namespace ForensicSearchServer.Persistence.Models
{
    /// <summary>
    /// Persisted form of one plate read, with the time in UTC.
    /// </summary>
    public class LicensePlateObjectModel : DbModel
    {
        public Guid CameraId { get; set; }

        public string LicensePlate { get; set; }

        public DateTime HighlightTime { get; set; }
    }
}
