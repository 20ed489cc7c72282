using System;

namespace ForensicSearchCommon.Communication
{
    /// <summary>
    /// Status update that the server role sends to its clients in its custom event.
    /// </summary>
    [Serializable]
    public class CEPluginUpdate
    {
        public Guid PluginId { get; set; }

        public String Status { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
