/*
 * Row of the LicensePlateObjectModel table: a plate string read by one camera at its highlight
 * time.
 */
using System;

namespace ForensicSearchServer.Persistence.Models
{
    public class LicensePlateObjectModel: DbModel
    {
        public Guid CameraId { get; set; }
        public string LicensePlate { get; set; }
        public DateTime HighlightTime { get; set; }
    }
}
