using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ForensicSearchServer.Persistence.Contracts;
using Genetec.Sdk;
using Genetec.Sdk.Entities;

namespace Telvonex.OptimizerCommon.Metadata.Source
{
    /// <summary>
    /// Reads each device's recorded metadata from the point stored in the database onwards, keeps
    /// that point up to date, and then waits for new metadata until the search is cancelled.
    /// </summary>
    internal class MetadataPlaybackReader : IMetadataReader
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        public event EventHandler<MetadataEventArgs> OnMetadata;

        public async Task<SearchedRangeCollection> StartAsync(SearchParameters searchParameters, Engine engine, IDbManager dbManager, CancellationToken ct = default)
        {
            var searchedRanges = new SearchedRangeCollection();
            var lastReadTimes = searchParameters.DeviceParameters.ToDictionary(d => d.DeviceId, d => dbManager.InitCameraData(d.Device.Guid));
            while (!ct.IsCancellationRequested)
            {
                foreach (var deviceParameters in searchParameters.DeviceParameters)
                {
                    Guid cameraGuid = deviceParameters.Device.Guid;
                    DateTime lastRead = lastReadTimes[deviceParameters.DeviceId];
                    if (!(engine.GetEntity(cameraGuid) is Camera camera))
                    {
                        continue;
                    }
                    foreach (var record in camera.GetMetadata(lastRead))
                    {
                        if (ct.IsCancellationRequested)
                        {
                            break;
                        }
                        OnMetadata?.Invoke(this, new MetadataEventArgs(record.Data, record.Timestamp, deviceParameters.Device, searchParameters.Cookie));
                        if (!searchedRanges.TryGetValue(deviceParameters.DeviceId, out var ranges))
                        {
                            searchedRanges[deviceParameters.DeviceId] = ranges = new TimeRangeCollection();
                        }
                        ranges.Add(new TimeRange(lastRead, record.Timestamp));
                        lastRead = lastReadTimes[deviceParameters.DeviceId] = record.Timestamp;
                        dbManager.UpdateLatestTimestamp(lastRead, cameraGuid);
                    }
                }
                try
                {
                    await Task.Delay(PollInterval, ct);
                }
                catch (TaskCanceledException)
                {
                }
            }
            return searchedRanges;
        }
    }
}
