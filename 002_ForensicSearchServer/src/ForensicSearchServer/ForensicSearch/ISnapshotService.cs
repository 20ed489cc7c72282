namespace ForensicSearchServer.ForensicSearch
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using ForensicSearchCommon.Models;
    using Genetec.Sdk;

    /// <summary>
    /// Retrieves video snapshots for found objects
    /// </summary>
    internal partial interface ISnapshotService
    {
        /// <summary>
        /// Retrieves snapshots for the specified video objects
        /// </summary>
        /// <param name="engine">The Genetec SDK engine instance</param>
        /// <param name="objectList">List of snapshots to retrieve</param>
        /// <param name="endTime">End time offset in milliseconds</param>
        /// <param name="cts">Cancellation token source</param>
        /// <returns>List of image data or null if cancelled</returns>
        Task<List<ImageData>> GetSnapshotsAsync(IEngine engine, List<Snapshot> objectList, int endTime, CancellationTokenSource cts);
    }
}
