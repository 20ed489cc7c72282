/*
 * Records licence plates for the selected cameras from one manufacturer by listening to engine
 * custom events. The plugin keeps the set of watched camera GUIDs in step with its settings
 * through RefreshCameraSearch and RemoveCamera, both of which take a lock. When a custom event
 * arrives from a watched camera, the handler looks up the event's definition by id. If its name
 * contains the lost-plate marker, the handler parses the message payload and writes the plate,
 * camera and time to the database. The constructor subscribes to engine events, and Dispose
 * unsubscribes.
 */
namespace ForensicSearchServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.ApplicationTracking;
    using Telvonex.LoggerRegistryConfig;
    using ForensicSearchCommon;
    using ForensicSearchCommon.Models;
    using ForensicSearchServer.LicensePlate;
    using ForensicSearchServer.Persistence.Contracts;
    using Genetec.Sdk;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Events;
    using Genetec.Sdk.Queries;

    /// <summary>
    /// License Plate search.
    /// </summary>
    public class LicensePlateSearchManager : IDisposable
    {
        /// <summary>
        /// Matched with Contains, so any custom event whose name includes this text counts as a
        /// plate event.
        /// </summary>
        private const string AlpvLostEvent = "ALPV.Lost";

        private readonly Engine myEngine;
        private readonly IDbManager myDbManager;

        /// <summary>
        /// Guards cameraList for the refresh, remove and add paths and the event check.
        /// </summary>
        private readonly object cameraListLock = new object();

        private HashSet<Guid> cameraList = new HashSet<Guid>();

        // To detect redundant calls
        private bool disposedValue;
        /// <summary>
        /// Resolves custom event ids to their definitions, which give the names checked against
        /// AlpvLostEvent.
        /// </summary>
        private SystemConfiguration configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensePlateSearchManager"/> class.
        /// </summary>
        /// <param name="dbManager">Db.</param>
        /// <param name="engine">Engine.</param>
        public LicensePlateSearchManager(
            IDbManager dbManager,
            IEngine engine)
        {
            Log.Debug("Start LicensePlateSearchManager", new object[] { });
            myDbManager = dbManager;
            // The engine must be a concrete Engine, because the subscription and the event filter
            // below are made on the cast result.
            myEngine = engine as Engine;
            configuration = engine.GetEntity(SystemConfiguration.SystemConfigurationGuid) as SystemConfiguration;
            myEngine.EventReceived += this.OnEngineEventReceived;
            // Restricts the events this engine connection delivers to custom events, the only type
            // the handler processes.
            myEngine.SetEventFilter(new List<EventType> { EventType.CustomEvent });
            Log.Debug("Started OnEngineEventReceived", new object[] { });
        }

        /// <summary>
        /// Remove camera from list.
        /// </summary>
        /// <param name="cameraGuid">camera Guid.</param>
        public void RemoveCamera(Guid cameraGuid)
        {
            lock (this.cameraListLock)
            {
                // HashSet.Remove does nothing if the camera is not in the set.
                this.cameraList.Remove(cameraGuid);
            }
        }

        /// <summary>
        /// Refresh camera list.
        /// </summary>
        /// <param name="pluginConfig">plugin settings.</param>
        public void RefreshCameraSearch(PluginConfig pluginConfig)
        {
            lock (this.cameraListLock)
            {
                Log.Debug("RefreshCameraSearch", new object[] { });

                // remove cameras that search is not selected
                var cameraListCopy = this.cameraList.ToList();
                // Enumerates a copy, because removing from the HashSet while enumerating it would
                // throw; e.g. set {A,B} and settings {B,C} drop A here, and C is added below if it
                // passes the manufacturer check.
                foreach (var cameraGuid in cameraListCopy)
                {
                    if (!pluginConfig.CameraList.Contains(cameraGuid))
                    {
                        this.cameraList.Remove(cameraGuid);
                    }
                }

                foreach (Guid camGuid in pluginConfig.CameraList)
                {
                    if (!this.cameraList.Contains(camGuid))
                    {
                        // A camera that fails the check is not added, so every later refresh
                        // checks it again.
                        Camera camera = this.GetTelvonexMetadataCamera(camGuid);
                        if (camera != null)
                        {
                            Telvonex.LoggerRegistryConfig.Log.Debug($"Added camera to search {camGuid}", new object[] { });
                            this.AddCamera(camera);
                        }
                    }
                }

                // Reports the number of configured cameras, not the number actually watched.
                TrackerFactory.Instance.TrackEvent("Search session running", "CameraCount", pluginConfig.CameraList.Count);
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
            // Repeated Dispose calls are ignored once the flag is set.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.myEngine != null)
                    {
                        this.myEngine.EventReceived -= this.OnEngineEventReceived;
                    }
                }

                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Returns the camera only when the GUID resolves to a Camera, its unit resolves to a
        /// VideoUnit, and the unit's Manufacturer string equals the literal below exactly, with
        /// case counted; otherwise it returns null.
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

        private void AddCamera(Camera camera)
        {
            // Monitor locks are re-entrant, so taking the lock here while RefreshCameraSearch
            // already holds it on the same thread does not block.
            lock (this.cameraListLock)
            {
                if (!this.cameraList.Contains(camera.Guid))
                {
                    this.cameraList.Add(camera.Guid);
                }
            }
        }

        private void OnEngineEventReceived(object sender, EventReceivedEventArgs e)
        {
            try
            {
                // Events from cameras outside the watched set are dropped before any event lookup
                // or parsing.
                lock (this.cameraListLock)
                {
                    if (!this.cameraList.Contains(e.SourceGuid))
                    {
                        return;
                    }
                }

                if (e.EventType == EventType.CustomEvent)
                {
                    var ev = e.Event as CustomEventInstance;
                    if (ev != null)
                    {
                        // The event instance carries only an id; its definition gives the name
                        // used for the marker test.
                        var customEvent = this.configuration.CustomEventService.GetCustomEvent(ev.Id.EventId);

                        if (customEvent.Name.Contains(AlpvLostEvent))
                        {
                            // The success result is ignored; a failed parse leaves payload null or
                            // without a plate, and the check below then skips the event.
                            LicensePlateEventPayload.TryDeserialize(ev.Message, out var payload);

                            if (!string.IsNullOrEmpty(payload?.LicensePlate))
                            {
                                LicensePlateObject obj = new LicensePlateObject();

                                // "Timestamp":"1751035100853"
                                if (long.TryParse(payload.Timestamp, out var highlightTime))
                                {
                                    // Timestamp is read as milliseconds since the Unix epoch in
                                    // UTC, e.g. "1500" gives 1.5 seconds past the epoch; text that
                                    // is not a number falls back to the engine event's own
                                    // timestamp.
                                    obj.HighlightTime = DateTimeOffset.FromUnixTimeMilliseconds(highlightTime).UtcDateTime;
                                }
                                else
                                {
                                    obj.HighlightTime = e.Event.Timestamp;
                                }

                                obj.LicensePlate = payload.LicensePlate;
                                obj.CameraId = e.SourceGuid;

                                this.myDbManager.AddLicensePlateObject(obj);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at debug level and swallowed, so one bad event does not
                // stop later events from being handled.
                Log.Debug($"OnEngineEventReceived exception {ex}", new object[] { });
            }
        }
    }
}
