/*
 * Row of the CameraDataObjectModel table, holding one camera's last read time and an attributes
 * value.
 */
using System;

namespace ForensicSearchServer.Persistence.Models
{
    public class CameraDataObjectModel: DbModel
    {
        public Guid CameraId { get; set; }
        public DateTime LastReadTimestamp { get; set; }
        public int Attributes { get; set; }
    }
}
