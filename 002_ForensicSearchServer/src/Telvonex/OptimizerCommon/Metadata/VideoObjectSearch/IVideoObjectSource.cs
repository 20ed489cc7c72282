namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using ForensicSearchServer.Persistence.Contracts;

    /// <summary>
    /// Source of video objects found in metadata.
    /// </summary>
    internal interface IVideoObjectSource
    {
        /// <summary>
        /// Raised when video objects matching the search are found.
        /// </summary>
        event EventHandler<VideoObjectsFoundEventArgs> OnObjectsFound;

        /// <summary>
        /// Starts the search.
        /// </summary>
        /// <param name="searchParameters">Defines from which sources to retrieve metadata.</param>
        /// <param name="engine">Genetec SDK engine.</param>
        /// <param name="dbManager">Database manager.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>A report with data about what has been covered during the search.</returns>
        Task<SearchReport> StartAsync(SearchParameters searchParameters, Genetec.Sdk.Engine engine, IDbManager dbManager, CancellationToken ct = default);
    }
}
