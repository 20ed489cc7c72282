using System;
using System.Threading;
using System.Threading.Tasks;
using ForensicSearchServer.Persistence.Contracts;
using Genetec.Sdk;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    /// <summary>
    /// Reads the source of metadata.
    /// </summary>
    internal interface IMetadataReader
    {
        /// <summary>
        /// Raised for each metadata item read from the source.
        /// </summary>
        event EventHandler<MetadataEventArgs> OnMetadata;

        /// <summary>
        /// Reads metadata for the ranges in searchParameters until the read ends or ct is
        /// cancelled, and returns the ranges that were searched.
        /// </summary>
        Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters, Engine m_sdkEngine, IDbManager dbManager, CancellationToken ct = default(CancellationToken));
    }

}
