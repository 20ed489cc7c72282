namespace ForensicSearchClient.Service.Events
{
    using System;
    using ForensicSearchCommon.Communication;

    /// <summary>
    /// The update that the server role sent with its custom event.
    /// </summary>
    public class ForensicSearchClientServiceCeEventArgs : EventArgs
    {
        public ForensicSearchClientServiceCeEventArgs(CEPluginUpdate update)
        {
            Update = update;
        }

        public CEPluginUpdate Update { get; }
    }
}
