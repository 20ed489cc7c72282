using System;

namespace ForensicSearchCommon.Communication
{
    /// <summary>
    /// Serializable lets instances cross process or domain boundaries by serialization.
    /// </summary>
    [Serializable]
    public class CEPluginUpdate
    {
        public Guid PluginId { get; set; }

        public String Status { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
