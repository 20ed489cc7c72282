using Telvonex;
using Telvonex.ApplicationTracking;
using ForensicSearchCommon;
using ForensicSearchServer.ForensicSearch;
using ForensicSearchServer.Persistence.Contracts;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ForensicSearchServer
{
    /// <summary>
    /// Keeps one background search task per camera, keyed by camera GUID, with its cancellation
    /// source.
    /// </summary>
    public class SearchManager
    {
        /// <summary>
        /// Guards cameraDictionary in RemoveCamera and RefreshCameraSearch.
        /// </summary>
        private readonly object cameraDictionaryLock = new object();
        private readonly Engine myEengine;
        private Dictionary<Guid, TaskData> cameraDictionary = new Dictionary<Guid, TaskData>();
        private readonly IDbManager myDbManager;

        public SearchManager(IDbManager dbManager, IEngine engine)
        {
            LoggerRegistryConfig.Log.Debug("Start SearchManager");
            this.myDbManager = dbManager;
            // The cast requires the passed engine to be the concrete Engine type.
            myEengine = (Engine)engine;
        }

        public void RemoveCamera(Guid cameraGuid)
        {
            lock (cameraDictionaryLock)
            {
                if (cameraDictionary.TryGetValue(cameraGuid, out var task))
                {
                    // Cancel then wait, under the lock, so the search has ended before its entry
                    // goes; a search that ignores the token blocks this call.
                    task.Cts.Cancel();
                    task.Task.Wait();
                    LoggerRegistryConfig.Log.Debug($"cameraSearch stoped for {cameraGuid} ");
                }
                else
                {
                    LoggerRegistryConfig.Log.Debug($"No running cameraSearch for {cameraGuid} ");
                }
                // Removal is safe for GUIDs that were never added.
                cameraDictionary.Remove(cameraGuid);
            }
        }

        public void StopSearch()
        {
            foreach (KeyValuePair<Guid, TaskData> camera in cameraDictionary)
            {
                camera.Value.Cts.Cancel();
                camera.Value.Task.Wait();
            }
        }

        public void AddCamera(Camera camera)
        {
            // A camera already in the dictionary keeps its running search; no second task is
            // started.
            if (cameraDictionary.ContainsKey(camera.Guid) == false)
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                // The search runs on the thread pool; exceptions stay inside the task and surface
                // only when Wait is called.
                var backgroundTask = Task.Run(() =>
                {
                    VideoSearcher videoSearcher = new VideoSearcher();
                    videoSearcher.StartSearch(myEengine, myDbManager, camera, cts.Token);
                });
                cameraDictionary.Add(camera.Guid, new TaskData(backgroundTask, cts));
            }
        }
        public Camera GetTelvonexMetadataCamera(Guid cameraGuid)
        {
            //Get camera and check if manufacturer is Telvonex
            Camera camera = (Camera)myEengine.GetEntity(cameraGuid);
            if (camera == null)
            {
                LoggerRegistryConfig.Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} camera = null");
                return null;
            }
            
            LoggerRegistryConfig.Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} Name {camera.Name}");

            Guid cameraUnitGuid = camera.Unit;
            VideoUnit unit = (VideoUnit)myEengine.GetEntity(cameraUnitGuid);
            if (unit == null)
            {
                LoggerRegistryConfig.Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} unit == null");
                return null;
            }


            if (unit.Manufacturer == null)
            {
                LoggerRegistryConfig.Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} unit.Manufacturer == null");
                return null;
            }
            // Exact, case-sensitive match; any other maker name returns null and the camera gets
            // no search.
            if (unit.Manufacturer == "Telvonex")
            {
                LoggerRegistryConfig.Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} Telvonex camera found");
                return camera;
            }
            return null;
        }

        public void RefreshCameraSearch(PluginConfig pluginConfig)
        {
            lock (cameraDictionaryLock)
            {
                LoggerRegistryConfig.Log.Debug("RefreshCameraSearch");
                //check cameras that shouldnt be in the list
                foreach (KeyValuePair<Guid, TaskData> camera in cameraDictionary.ToList())
                {
                    if (!pluginConfig.CameraList.Contains(camera.Key))
                    {
                        if (cameraDictionary.TryGetValue(camera.Key, out var task))
                        {
                            task.Cts.Cancel();
                            task.Task.Wait();
                            LoggerRegistryConfig.Log.Debug($"cameraSearch stoped for {camera.Key} ");
                        }
                        else
                        {
                            LoggerRegistryConfig.Log.Debug($"No running cameraSearch for {camera.Key} ");
                        }
                        cameraDictionary.Remove(camera.Key);   
                    }
                }

                //Add new cameras
                foreach (var cameraGuid in pluginConfig.CameraList)
                {
                    if (!cameraDictionary.ContainsKey(cameraGuid))
                    {
                        // Non-Telvonex or missing cameras are skipped, but still stay in the config
                        // list and the tracked count.
                        Camera newCamera = GetTelvonexMetadataCamera(cameraGuid);
                        if (newCamera != null)
                        {
                            LoggerRegistryConfig.Log.Debug($"Added camera to search {cameraGuid}");
                            AddCamera(newCamera);
                        }
                    }

                }
                TrackerFactory.Instance.TrackEvent("Search session running", "CameraCount", pluginConfig.CameraList.Count);
            }
        }

    }
}
