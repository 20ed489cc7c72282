/*
 * Runs the plugin inside its Security Center role and wires the other managers to the role's saved
 * settings. On load it sets up tracking and logging, creates the query manager, reads the
 * configuration from the role and subscribes to entity invalidation and removal. On start, after a
 * ten-second pause, it builds the forensic search and license plate managers and hands each the
 * configuration. A change to the role made elsewhere reloads the configuration and makes both
 * managers re-check their cameras. A camera removed from the system is stopped, dropped from both
 * managers and deleted from the saved settings. A daily timer reports the configured camera count.
 */
namespace ForensicSearchServer
{
    using ForensicSearchCommon;
    using ForensicSearchCommon.Models;
    using ForensicSearchServer.Modules;
    using ForensicSearchServer.Persistence.Modules;
    using Genetec.Sdk;
    using Genetec.Sdk.Diagnostics.Logging.Core;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Entities.Utilities;
    using Genetec.Sdk.Events;
    using Genetec.Sdk.EventsArgs;
    using Genetec.Sdk.Plugin;
    using Genetec.Sdk.Plugin.Interfaces;
    using Genetec.Sdk.Workflows;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Plugin module class.
    /// </summary>
    [PluginProperty(typeof(ForensicSearchPluginDescriptor))]
    public partial class PluginModule : Plugin, IPluginDatabaseSupport
    {
        /// <summary>
        /// 24 × 60 × 60 × 1000 = 86,400,000 ms, which is the interval of the alive timer below.
        /// </summary>
        private const double MillisecondsInADay = 24 * 60 * 60 * 1000; // 24 hours in milliseconds

        /// <summary>
        /// One database manager shared by the query manager and both search managers, and exposed
        /// through IPluginDatabaseSupport via the DatabaseManager property.
        /// </summary>
        private readonly DbManager pluginDbManager = new DbManager();
        /// <summary>
        /// Stays null until OnPluginStartAsync runs, after its ten-second delay; the removal and
        /// invalidation handlers call into it. Not created once the plugin is disposed.
        /// </summary>
        private SearchManager searchManager;
        private LicensePlateSearchManager licensePlateSearchManager;
        /// <summary>
        /// Replaced as a whole by each LoadPluginConfiguration call, and read by query handling,
        /// both managers and the daily telemetry callback.
        /// </summary>
        private PluginConfig mpluginConfig;
        private QueryManager mqueryManager;
        private bool isDisposed;
        private Logger mlogger = Logger.CreateClassLogger(typeof(PluginModule));

        /// <summary>
        /// Created disabled; LoadPluginConfiguration attaches the Elapsed handler and enables it,
        /// so it first fires one day after the first configuration load.
        /// </summary>
        private readonly System.Timers.Timer aliveTimer = new System.Timers.Timer(MillisecondsInADay);

        /// <summary>
        /// Gets the report IDs supported by the plugin.
        /// </summary>
        public override System.Collections.Generic.List<Guid> SupportedCustomReports
        {
            get
            {
                // A new list is built on each read, so callers cannot change the plugin's set of
                // report GUIDs.
                return new System.Collections.Generic.List<Guid>
                {
                    Globals.ForensicSearchReportGuid,
                    Globals.LicensePlateSearchReportGuid
                };
            }
        }

        /// <summary>
        /// Gets the query types supported by the plugin.
        /// </summary>
        public override System.Collections.Generic.List<ReportQueryType> SupportedQueries
        {
            get
            {
                return new System.Collections.Generic.List<ReportQueryType>() { ReportQueryType.QueryCustomReport };
            }
        }

        /// <summary>
        /// Gets the event types the plugin subscribes to.
        /// </summary>
        public override System.Collections.Generic.List<EventType> SupportedEventSubscription
        {
            get
            {
                // Returns an empty list; the engine event filter for custom events is set by
                // LicensePlateSearchManager in its constructor.
                return new System.Collections.Generic.List<EventType>
                {
                };
            }
        }

        /// <summary>
        /// Gets the database manager.
        /// </summary>
        public DatabaseManager DatabaseManager
        {
            get { return this.pluginDbManager; }
        }

        /// <summary>
        /// Overridable method called when the plugin is loaded.
        /// </summary>
        protected override void OnPluginLoaded()
        {
            // Tracking and the logger are set up first, so the exception reporting and debug
            // logging below go to configured sinks.
            Tracker.Init("GFS");
            Telvonex.LoggerRegistryConfig.Log.Init(new SDKHelper.Logging.SecurityCenterLogger(false));
            SDKHelper.AssemblyResolver.Register(typeof(PluginModule).Assembly);

            Telvonex.LoggerRegistryConfig.Log.Debug($"Load ForensicSearch server version {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}", new object[] { });
            try
            {
                Telvonex.LoggerRegistryConfig.Log.Debug("OnPluginLoaded", new object[] { });
                // Marks the role as starting with a warning; OnPluginStartAsync later replaces
                // this same "RoleLoaded" entry with the running state.
                this.ModifyPluginState(new PluginStateEntry("RoleLoaded", "Plugin is starting")
                {
                    IsWarning = true
                });
                // The query manager is created before the configuration exists; it receives the
                // current configuration on each query instead of holding it.
                this.mqueryManager = new QueryManager(Engine, PluginGuid, this.pluginDbManager);
                mbroadcastManager = new BroadcastManager(Engine, PluginGuid);
                // The configuration is loaded before the handlers are attached, so an invalidation
                // that arrives at once already finds settings in place.
                this.LoadPluginConfiguration();
                this.Engine.EntitiesInvalidated += this.EngineOnEntitiesInvalidated;
                Engine.EntitiesRemoved += OnEntitiesRemoved;
            }
            catch (Exception ex)
            {
                // Failures are only reported to the tracker; the role keeps its "starting" warning
                // state.
                Tracker.Instance.TrackException(ex, "Failed to Load Plugin");
            }
        }

        /// <summary>
        /// Overridable method called when the plugin is started.
        /// </summary>
        protected override void OnPluginStart()
        {
            // Started without awaiting, so the platform's start callback returns at once;
            // OnPluginStartAsync catches its own exceptions.
            _ = OnPluginStartAsync();
        }

        /// <summary>
        /// Overridable method called when a report query is received.
        /// </summary>
        /// <param name="args">The report query received event arguments.</param>
        protected override async void OnQueryReceived(ReportQueryReceivedEventArgs args)
        {
            // The method is async void, so this catch keeps an exception from escaping to the
            // platform's callback thread.
            try
            {
                await this.mqueryManager.OnQueryReceivedAsync(args, this.mpluginConfig);
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex, "OnQueryReceived Failed");
            }
        }

        /// <summary>
        /// Overridable method called when a report query is cancelled.
        /// </summary>
        /// <param name="args">The report query cancelled event arguments.</param>
        protected override void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
            Telvonex.LoggerRegistryConfig.Log.Debug("OnQueryCancelled", new object[] { });
            // Cancellation is handled by the query manager, which owns the running queries.
            this.mqueryManager.OnQueryCancelled(args);
        }

        /// <summary>
        /// Disposes the plugin. If overridden, call base.Dispose(isDisposing).
        /// </summary>
        /// <param name="disposing">
        /// Indicate whether it is currently being disposed (as opposed to destructed);
        /// Always pass this parameter to inherited objects.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.isDisposed = true;
                // Detaches the engine handlers first, so no removal or invalidation callback
                // reaches managers that are about to be disposed.
                if (this.Engine != null)
                {
                    this.Engine.EntitiesInvalidated -= this.EngineOnEntitiesInvalidated;
                    Engine.EntitiesRemoved -= OnEntitiesRemoved;
                }

                // The null-conditional calls cover disposal before OnPluginStartAsync has created
                // the search managers.
                this.aliveTimer?.Dispose();
                this.mqueryManager?.Dispose();
                this.searchManager?.Dispose();
                this.licensePlateSearchManager?.Dispose();
                this.mlogger?.Dispose();
            }
        }

        private void OnEntitiesRemoved(object sender, EntitiesRemovedEventArgs e)
        {
            // Fire-and-forget wrapper; OnEntitiesRemovedAsync catches and tracks its own
            // exceptions.
            _ = OnEntitiesRemovedAsync(e);
        }

        private async Task OnEntitiesRemovedAsync(EntitiesRemovedEventArgs e)
        {
            try
            {
                // For each removed camera: await its forensic search task ending, drop it from the
                // license plate set, then remove it from the configuration and write the
                // configuration back to the role.
                foreach (EntityUpdateInfo entity in e.Entities.Where(i => i.EntityType == EntityType.Camera))
                {
                    Telvonex.LoggerRegistryConfig.Log.Debug($"Camera {entity.EntityGuid} removed from system, " + "stop search and remove from database", new object[] { });
                    // During the start delay the managers do not exist yet; they are later built
                    // from the trimmed configuration.
                    if (this.searchManager != null)
                    {
                        await this.searchManager.RemoveCameraAsync(entity.EntityGuid);
                    }
                    this.licensePlateSearchManager?.RemoveCamera(entity.EntityGuid);
                    Role pluginRole = Engine.GetEntity(PluginGuid) as Role;
                    // If the role entity cannot be found, the method returns at once, and any
                    // cameras later in the removed list are not processed.
                    if (pluginRole == null)
                    {
                        return;
                    }

                    this.mpluginConfig.CameraList.Remove(entity.EntityGuid);
                    // Persisting the trimmed list means the next LoadPluginConfiguration no longer
                    // brings the deleted camera back.
                    pluginRole.SpecificConfiguration = SerializationHelper.SerializeToString(this.mpluginConfig);
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex, "Failed OnEntitiesRemoved");
            }
        }

        private async Task OnPluginStartAsync()
        {
            try
            {
                // The role shows as running before the managers exist; they are created after the
                // delay below.
                await mbroadcastManager.InitializeAsync();
                // InitializeAsync saved the custom event number in the role; read it back.
                this.LoadPluginConfiguration();
                this.ModifyPluginState(new PluginStateEntry("RoleLoaded", "Plugin is up and running"));

                await Task.Delay(TimeSpan.FromSeconds(10));
                if (this.isDisposed)
                {
                    return;
                }

                // The forensic searches are started before the license plate manager, whose
                // constructor subscribes to engine events and sets the event filter.
                this.searchManager = new SearchManager(this.pluginDbManager, Engine);
                await this.searchManager.RefreshCameraSearchAsync(this.mpluginConfig);

                this.licensePlateSearchManager = new LicensePlateSearchManager(this.pluginDbManager, Engine);
                this.licensePlateSearchManager.RefreshCameraSearch(this.mpluginConfig);

                await SDKHelper.Services.EntityPrefetchSingletonService.Instance.PreloadEntitiesAsync(this.Engine.ReportManager);
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void EngineOnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            _ = EngineOnEntitiesInvalidatedAsync(sender, e);
        }

        private async Task EngineOnEntitiesInvalidatedAsync(object sender, EntitiesInvalidatedEventArgs e)
        {
            try
            {
                // Local updates are skipped, so only changes made outside this process trigger a
                // reload.
                if (e.IsLocalUpdate)
                {
                    return;
                }

                // Only an invalidation that includes this plugin's own role entity reloads the
                // settings; other entities are ignored.
                if (e.Entities.FirstOrDefault(x => x.EntityGuid == PluginGuid) == null)
                {
                    return;
                }

                Telvonex.LoggerRegistryConfig.Log.Debug("EngineOnEntitiesInvalidated", new object[] { });
                // Reload, then let each manager compare its running cameras with the new list,
                // stopping ones no longer selected and adding new ones.
                this.LoadPluginConfiguration();
                await this.searchManager.RefreshCameraSearchAsync(this.mpluginConfig);
                this.licensePlateSearchManager.RefreshCameraSearch(this.mpluginConfig);
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void LoadPluginConfiguration()
        {
            // Falls back to the default configuration when the role entity is missing or holds no
            // settings string.
            if (this.Engine.GetEntity(this.PluginGuid) is Role mrole && mrole.SpecificConfiguration != null)
            {
                this.mpluginConfig =
                    SerializationHelper.DeserializeFromString<PluginConfig>(
                        mrole.SpecificConfiguration);
                this.mlogger.TraceInformation("Plugin configuration was loaded successfully");
            }
            else
            {
                this.mpluginConfig = PluginConfig.GetDefaultConfig();
                this.mlogger.TraceWarning("Plugin configuration was null");
            }

            // The Enabled check attaches the Elapsed handler only once; later reloads find the
            // timer enabled and skip adding another handler.
            if (!this.aliveTimer.Enabled)
            {
                this.aliveTimer.Elapsed += this.ExecuteEveryDayMethod;
                this.aliveTimer.Enabled = true;
            }
        }

        private void ExecuteEveryDayMethod(object source, System.Timers.ElapsedEventArgs e)
        {
            // Counts the GUIDs in the configuration, including cameras that the managers skipped
            // because they failed the manufacturer check.
            Tracker.Instance.TrackEvent("Search session running", "CameraCount", this.mpluginConfig.CameraList.Count);
        }
    }
}
