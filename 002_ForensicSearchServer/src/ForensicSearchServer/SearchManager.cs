/*
 * Runs one background forensic search per selected camera from one manufacturer. Each task is kept
 * in a dictionary by camera GUID, together with its cancellation source. RefreshCameraSearchAsync
 * compares the dictionary with the settings, cancels and awaits the cameras that are no longer
 * selected, and starts searches for new ones. RemoveCameraAsync stops a single camera. Both take a
 * one-slot semaphore, which serializes them and, unlike a lock, can be held across await.
 */
namespace ForensicSearchServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.ApplicationTracking;
    using Telvonex.LoggerRegistryConfig;
    using ForensicSearchCommon;
    using ForensicSearchServer.ForensicSearch;
    using ForensicSearchServer.Persistence.Contracts;
    using Genetec.Sdk;
    using Genetec.Sdk.Entities;

    /// <summary>
    /// Forensic search.
    /// </summary>
    public class SearchManager : IDisposable
    {
        private readonly Engine myEngine;
        private readonly IDbManager myDbManager;

        /// <summary>
        /// A one-slot SemaphoreSlim acts as an async mutex, because C# does not allow await inside
        /// a lock block.
        /// </summary>
        private readonly SemaphoreSlim cameraDictionarySemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Camera GUID to its running search task and cancellation source; changed only while the
        /// semaphore is held.
        /// </summary>
        private Dictionary<Guid, TaskData> cameraDictionary = new Dictionary<Guid, TaskData>();

        // To detect redundant calls
        private bool disposedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchManager"/> class.
        /// </summary>
        /// <param name="dbManager">Db.</param>
        /// <param name="engine">Engine.</param>
        public SearchManager(
            IDbManager dbManager,
            IEngine engine)
        {
            Log.Debug("Start SearchManager", new object[] { });
            myDbManager = dbManager;
            myEngine = engine as Engine;
        }

        /// <summary>
        /// Remove camera and await the end of its search task.
        /// </summary>
        /// <param name="cameraGuid">camera guid.</param>
        /// <returns>task.</returns>
        public async Task RemoveCameraAsync(Guid cameraGuid)
        {
            await this.cameraDictionarySemaphore.WaitAsync();
            try
            {
                if (this.cameraDictionary.TryGetValue(cameraGuid, out var taskData))
                {
                    // Cancels and then awaits, so the search has ended before its entry is
                    // removed; a search that ended with an exception is logged and removed too.
                    taskData.Cts.Cancel();
                    try
                    {
                        await taskData.Task;
                    }
                    catch (Exception ex)
                    {
                        Log.Debug($"cameraSearch for {cameraGuid} had failed: {ex}", new object[] { });
                    }
                    Log.Debug($"cameraSearch stoped for {cameraGuid} ", new object[] { });
                }
                else
                {
                    Log.Debug($"No running cameraSearch for {cameraGuid} ", new object[] { });
                }

                // Dictionary.Remove does nothing when the camera has no entry.
                this.cameraDictionary.Remove(cameraGuid);
            }
            finally
            {
                this.cameraDictionarySemaphore.Release();
            }
        }

        /// <summary>
        /// Refresh camera list and start or stop the search tasks.
        /// </summary>
        /// <param name="pluginConfig">plugin settings.</param>
        /// <returns>task.</returns>
        public async Task RefreshCameraSearchAsync(PluginConfig pluginConfig)
        {
            await this.cameraDictionarySemaphore.WaitAsync();
            try
            {
                Log.Debug("RefreshCameraSearch", new object[] { });

                // remove cameras that search is not selected
                var cameraDictionaryCopy = this.cameraDictionary.ToList();
                // Iterates a snapshot, because entries are removed from the dictionary inside the
                // loop.
                foreach (var camera in cameraDictionaryCopy)
                {
                    if (!pluginConfig.CameraList.Contains(camera.Key))
                    {
                        if (this.cameraDictionary.TryGetValue(camera.Key, out var taskData))
                        {
                            taskData.Cts.Cancel();
                            // Cameras being removed are awaited one after another, so a refresh
                            // takes at least as long as all of those searches take to stop. A
                            // search that ended with an exception is logged and removed too.
                            try
                            {
                                await taskData.Task;
                            }
                            catch (Exception ex)
                            {
                                Log.Debug($"cameraSearch for {camera.Key} had failed: {ex}", new object[] { });
                            }
                            Log.Debug($"cameraSearch stoped for {camera.Key} ", new object[] { });
                        }
                        else
                        {
                            Log.Debug($"No running cameraSearch for {camera.Key} ", new object[] { });
                        }

                        this.cameraDictionary.Remove(camera.Key);
                    }
                }

                foreach (Guid camGuid in pluginConfig.CameraList)
                {
                    if (!this.cameraDictionary.ContainsKey(camGuid))
                    {
                        // Only cameras that pass the manufacturer check get a search task; skipped
                        // cameras are checked again on every refresh.
                        Camera camera = this.GetTelvonexMetadataCamera(camGuid);
                        if (camera != null)
                        {
                            Log.Debug($"Added camera to search {camGuid}", new object[] { });
                            this.AddCamera(camera);
                        }
                    }
                }

                // Reports the configured camera count, including cameras that got no task.
                TrackerFactory.Instance.TrackEvent("Search session running", "CameraCount", pluginConfig.CameraList.Count);
            }
            finally
            {
                this.cameraDictionarySemaphore.Release();
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">bool.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Returns the camera only when the GUID resolves to a Camera whose unit resolves to a
        /// VideoUnit with a Manufacturer exactly equal to the literal below; otherwise it returns
        /// null.
        /// </summary>
        private Camera GetTelvonexMetadataCamera(Guid cameraGuid)
        {
            var camera = this.myEngine.GetEntity(cameraGuid) as Camera;

            if (camera == null)
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} camera = null", new object[] { });
                return null;
            }

            Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} Name {camera.Name}", new object[] { });

            VideoUnit unit = this.myEngine.GetEntity(camera.Unit) as VideoUnit;
            if (unit == null)
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} unit == null", new object[] { });
                return null;
            }

            if (unit.Manufacturer == null)
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} unit.Manufacturer == null", new object[] { });
                return null;
            }

            if (unit.Manufacturer == "Telvonex")
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} Telvonex camera found", new object[] { });
                return camera;
            }

            // Metadata search only works for Telvonex cameras.
            return null;
        }

        /// <summary>
        /// Has no locking of its own and is called from RefreshCameraSearchAsync while the
        /// semaphore is held.
        /// </summary>
        private void AddCamera(Camera camera)
        {
            CancellationTokenSource cts;

            if (!this.cameraDictionary.ContainsKey(camera.Guid))
            {
                cts = new CancellationTokenSource();
                // The search runs on the thread pool, and the lambda captures this camera and its
                // own token source, so each task can be cancelled separately.
                var task = Task.Run(() =>
                {
                    VideoSearcher videoSearcher = new VideoSearcher();
                    videoSearcher.StartSearch(
                        this.myEngine,
                        this.myDbManager,
                        camera,
                        cts.Token);
                });

                // Stores the task together with its source, so RemoveCameraAsync and
                // RefreshCameraSearchAsync can cancel it and then await it.
                this.cameraDictionary.Add(camera.Guid, new TaskData(task, cts));
            }
        }
    }
}
