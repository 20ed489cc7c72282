using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telvonex.LoggerRegistryConfig;
using Telvonex.ApplicationTracking;
using ForensicSearchCommon;
using ForensicSearchCommon.Models;
using ForensicSearchCommunication;
using ForensicSearchServer.LicensePlate;
using ForensicSearchServer.Persistence.Contracts;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Events;
using Genetec.Sdk.Media;
using Genetec.Sdk.Queries;
using Newtonsoft.Json;

namespace ForensicSearchServer
{
    /// <summary>
    /// Watches custom events from a tracked set of cameras and stores each plate read from an
    /// "ALPV.Lost" event through the database manager.
    /// </summary>
    public class LicensePlateSearchManager : IDisposable
    {
        private const string AlpvLostEvent = "ALPV.Lost";

        private readonly object cameraListLock = new object();
        private readonly Engine myEengine;
        private readonly IDbManager myDbManager;
        private bool disposedValue;
        private HashSet<Guid> cameraList = new HashSet<Guid>();
        private SystemConfiguration configuration;

        public LicensePlateSearchManager(IDbManager dbManager, IEngine engine)
        {
            Log.Debug("Start LicensePlateSearchManager");
            myDbManager = dbManager;
            myEengine = (Engine)engine;
            // The system configuration entity is read once here and later used to turn custom
            // event ids into names.
            configuration = (SystemConfiguration)engine.GetEntity(SystemConfiguration.SystemConfigurationGuid);
            myEengine.EventReceived += OnEngineEventReceived;
            // Only custom events are requested, since the handler ignores every other event type.
            myEengine.SetEventFilter(new List<EventType>() { EventType.CustomEvent });
            Log.Debug("Started OnEngineEventReceived");
        }

        /// <summary>
        /// Stops storing plate events from this camera; removing a camera that is not tracked does
        /// nothing.
        /// </summary>
        public void RemoveCamera(Guid cameraGuid)
        {
            lock (cameraListLock)
            {
                cameraList.Remove(cameraGuid);
            }
        }

        /// <summary>
        /// Makes the tracked set match the configured camera list. Cameras no longer configured are
        /// dropped, and new ones are added only when they resolve to an Telvonex unit.
        /// </summary>
        public void RefreshCameraSearch(PluginConfig pluginConfig)
        {
            lock (cameraListLock)
            {
                Log.Debug("RefreshCameraSearch");
                // The set is copied first because elements are removed from it inside the loop.
                foreach (var camera in cameraList.ToList())
                {
                    if (!pluginConfig.CameraList.Contains(camera))
                    {
                        cameraList.Remove(camera);
                    }
                }
                foreach (var camera in pluginConfig.CameraList)
                {
                    if (!cameraList.Contains(camera))
                    {
                        var metaCamera = GetTelvonexMetadataCamera(camera);
                        if (metaCamera != null)
                        {
                            Log.Debug($"Added camera to search {camera}");
                            // AddCamera takes the same lock again, which works because Monitor
                            // locks are reentrant on the same thread.
                            AddCamera(metaCamera);
                        }
                    }
                }
                TrackerFactory.Instance.TrackEvent("Search session running", "CameraCount", pluginConfig.CameraList.Count);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the event subscription is released; the engine and the database manager are not
        /// disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (myEengine != null)
                    {
                        myEengine.EventReceived -= OnEngineEventReceived;
                    }
                }
                disposedValue = true;
            }
        }
        
        /// <summary>
        /// Returns the camera only when its video unit reports the manufacturer "Telvonex". It returns
        /// null for an unknown camera, a missing unit or a missing manufacturer.
        /// </summary>
        private Camera GetTelvonexMetadataCamera(Guid cameraGuid)
        {
            var camera = (Camera)myEengine.GetEntity(cameraGuid);
            if (camera == null)
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} camera = null");
                return null;
            }
            
            Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} Name {camera.Name}");
            var unitGuid = camera.Unit;
            var unit = (VideoUnit)myEengine.GetEntity(camera.Unit);
            if (unit == null)
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} unit == null");
                return null;
            }
            if (unit.Manufacturer == null)
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} unit.Manufacturer == null");
                return null;
            }
            // The comparison is exact and case-sensitive.
            if (unit.Manufacturer == "Telvonex")
            {
                Log.Debug($"GetTelvonexMetadataCamera Camera Guid {cameraGuid} Telvonex camera found");
                return camera;
            }
            return null;
        }

        private void AddCamera(Camera camera)
        {
            lock (cameraListLock)
            {
                if (!cameraList.Contains(camera.Guid))
                {
                    cameraList.Add(camera.Guid);
                }
            }
        }

        /// <summary>
        /// Runs on engine event threads. Any exception is logged and swallowed so a bad event does
        /// not break the subscription.
        /// </summary>
        private void OnEngineEventReceived(object sender, EventReceivedEventArgs e)
        {
            try
            {
                // Reads the set without taking cameraListLock, while RefreshCameraSearch may
                // change it concurrently.
                if (!cameraList.Contains(e.SourceGuid))
                {
                    return;
                }
                if (e.EventType == EventType.CustomEvent && e.Event is CustomEventInstance customEventInstance)
                {
                    var eventName = configuration.CustomEventService.GetCustomEvent(customEventInstance.Id.EventId).Name;
                    // Contains rather than equality, so any custom event whose name includes
                    // "ALPV.Lost" matches.
                    if (eventName.Contains(AlpvLostEvent))
                    {
                        LicensePlateEventPayload.TryDeserialize((customEventInstance.Message), out var nonDynamicEvent);
                        // Payloads that fail to parse or have no "text" value are skipped.
                        if (!string.IsNullOrEmpty(nonDynamicEvent?.LicensePlate))
                        {
                            var licensePlateObject = new LicensePlateObject();
                            // capture_timestamp is Unix milliseconds, for example 1700000000000
                            // gives 2023-11-14 22:13:20 UTC. When it is missing or not a number,
                            // the event's own timestamp is used.
                            if (long.TryParse(nonDynamicEvent.Timestamp, out long timestampMs))
                            {
                                licensePlateObject.HighlightTime = DateTimeOffset.FromUnixTimeMilliseconds(timestampMs).UtcDateTime;
                            }
                            else
                            {
                                licensePlateObject.HighlightTime = e.Event.Timestamp;
                            }
                            licensePlateObject.LicensePlate = nonDynamicEvent.LicensePlate;
                            licensePlateObject.CameraId = e.SourceGuid;
                            myDbManager.AddLicensePlateObject(licensePlateObject);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"OnEngineEventReceived exception {ex}");
            }
        }
    }
}
