/*
 * Declares the asynchronous request for cropped snapshot images of a list of video objects, using
 * an SDK engine, a timeout and a cancellation source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ForensicSearchCommon.Models;
using Genetec.Sdk;

namespace ForensicSearchServer.ForensicSearch
{
    internal partial interface ISnapshotService
    {
        Task<List<ImageData>> GetSnapshotsAsync(IEngine engine, List<VideoObject> objectList, int timeout, CancellationTokenSource cts);
    }

}
