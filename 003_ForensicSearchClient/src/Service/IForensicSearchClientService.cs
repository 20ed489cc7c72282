namespace ForensicSearchClient.Service
{
    using System;
    using System.Collections.Generic;

    using ForensicSearchClient.Service.Events;
    using Genetec.Sdk.Workspace.Services;

    /// <summary>
    /// Exposed interface of the service.
    /// </summary>
    public interface IForensicSearchClientService : IService, IDisposable
    {
        /// <summary>
        /// An event handler that will be called when a Ce is received.
        /// </summary>
        event EventHandler<ForensicSearchClientServiceCeEventArgs> NotificationCustomEvent;

        /// <summary>
        /// Raised when the plug-in configuration changes.
        /// </summary>
        event EventHandler<ConfigEventArgs> ConfigChanged;

        /// <summary>
        /// Returns the Guids of the cameras currently configured for forensic search.
        /// </summary>
        List<Guid> GetConfiguredCameras();
    }
}
