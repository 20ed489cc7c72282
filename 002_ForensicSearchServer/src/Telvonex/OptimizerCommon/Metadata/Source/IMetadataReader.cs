namespace Telvonex.OptimizerCommon.Metadata.Source
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using ForensicSearchServer.Persistence.Contracts;

    /// <summary>
    /// Reads metadata from the VMS and notifies when new metadata is fetched.
    /// </summary>
    internal interface IMetadataReader
    {
        /// <summary>
        /// Raised when new metadata is fetched.
        /// </summary>
        event EventHandler<MetadataEventArgs> OnMetadata;

        /// <summary>
        /// Starts reading the sources specified by searchParameters.
        /// </summary>
        /// <param name="searchParameters">Defines from which sources to retrieve metadata.</param>
        /// <param name="engine">Genetec SDK engine.</param>
        /// <param name="dbManager">Database manager.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>The ranges that have been covered during the search.</returns>
        Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters, Genetec.Sdk.Engine engine, IDbManager dbManager, CancellationToken ct = default);
    }
}
