using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ForensicSearchCommon.Models;
using ForensicSearchCommunication.Models.ServerClient;
using Genetec.Sdk;

namespace ForensicSearchServer.ForensicSearch
{
    internal interface ISnapshotService
    {
        /// <summary>
        /// Returns null on failure. The caller's token can cancel only the processing after the
        /// query.
        /// </summary>
        Task<List<ImageData>> GetSnapshotsAsync(IEngine engine, List<VideoObject> objectList, int timeout, CancellationTokenSource cts);
    }

}
