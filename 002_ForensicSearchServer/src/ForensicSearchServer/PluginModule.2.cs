using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Timers;
using Telvonex;
using ForensicSearchCommon;
using ForensicSearchCommon.Communication;
using ForensicSearchServer.Logging;
using ForensicSearchServer.Modules;
using ForensicSearchServer.Persistence.Modules;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging;
using Genetec.Sdk.Entities;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Plugin.Interfaces;
using Path = System.IO.Path;
using Logger = Genetec.Sdk.Diagnostics.Logging.Core.Logger;
using LoggerRegistryConfig = Telvonex.LoggerRegistryConfig;
using TrackerFactory = Telvonex.ApplicationTracking.TrackerFactory;
using Timer = System.Timers.Timer;
using System.Management;
using ForensicSearchServer.ForensicSearch;
using ForensicSearchServer.Persistence.Contracts;
using System.Threading;
using Genetec.Sdk.WeakEventManagers;
using Genetec.Sdk.Entities.Utilities;

namespace ForensicSearchServer
{
    /// <summary>
    /// Entry class of the plugin role. Loading wires the config and engine events; starting brings
    /// up broadcasting and the per-camera searches.
    /// </summary>
    [PluginProperty(typeof(ForensicSearchPluginDescriptor))]
    public class PluginModule : Plugin, IPluginDatabaseSupport
    {
        /// <summary>
        /// Exposed as DatabaseManager and also handed to the query and search managers, so all
        /// three share one database manager.
        /// </summary>
        private readonly DbManager pluginDbManager = new DbManager();
        private readonly LoggingHandler loggingHandler = new LoggingHandler();
        private Logger mlogger = Logger.CreateClassLogger(typeof(PluginModule));

        private SearchManager searchManager;
        private PluginConfig mpluginConfig;
        private BroadcastManager mbroadcastManager;
        /// <summary>
        /// 86400000 ms is 24 h, so the alive event fires once a day after the timer is enabled in
        /// LoadPluginConfiguration.
        /// </summary>
        private Timer aliveTimer = new Timer(86400000);
        private QueryManager mqueryManager;

        public PluginModule()
        {
            // Registered in the constructor so dependency DLLs next to the plugin can be resolved
            // before any load or start code touches them.
            AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
        }

        #region Properties Implementation
        public override List<Guid> SupportedCustomReports => new List<Guid> { Globals.ForensicSearchReportGuid };

        public override List<ReportQueryType> SupportedQueries => new List<ReportQueryType> { ReportQueryType.TrafficConditions };

        public override List<EventType> SupportedEventSubscription => new List<EventType>();

        public DatabaseManager DatabaseManager => pluginDbManager;

        #endregion

        #region Function Implementation
        protected override void OnPluginLoaded()
        {
            loggingHandler.Init();
            LoggerRegistryConfig.Log.Debug($"Load ForensicSearch server version {Assembly.GetExecutingAssembly().GetName().Version}");

            try
            {
                LoggerRegistryConfig.Log.Debug("OnPluginLoaded");
                ModifyPluginState(new PluginStateEntry("RoleLoaded", "Plugin is starting")
                {
                    IsWarning = true,
                });

                // The query manager and broadcast manager are built before
                // LoadPluginConfiguration; OnPluginStart uses the broadcast manager, so a failure
                // here leaves it null.
                mqueryManager = new QueryManager(Engine, PluginGuid, pluginDbManager);
                mbroadcastManager = new BroadcastManager(Engine, PluginGuid);

                LoadPluginConfiguration();
                // Subscribed only after mpluginConfig is set, because both handlers read it.
                Engine.EntitiesInvalidated += EngineOnEntitiesInvalidated;
                Engine.EntitiesRemoved += OnEntitiesRemoved;
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackException(ex, "Failed to Load Plugin", null, null);
            }
        }

        protected override void OnPluginStart()
        {
            try
            {
                CancellationTokenSource cancelCts = new CancellationTokenSource();
                // Blocks start until broadcasting is initialised; the state is reported as running
                // only after this returns.
                mbroadcastManager.InitializeAsync().Wait();
                ModifyPluginState(new PluginStateEntry("RoleLoaded", "Plugin is up and running"));
                // The token is never cancelled, so this is a plain 10 s wait before searches
                // begin.
                cancelCts.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10)); //Some delay to avoid unnecessary log.warning on broadcasting.
                // searchManager is created only here, so removal or invalidation events arriving
                // before start reach a null manager and end in the catch.
                searchManager = new SearchManager(pluginDbManager, Engine);
                searchManager.RefreshCameraSearch(mpluginConfig);
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackException(ex);
            }
        }

        /// <summary>
        /// async void: the try/catch is the only place a failure of the query is seen; without it
        /// the exception would escape to the event caller.
        /// </summary>
        protected override async void OnQueryReceived(ReportQueryReceivedEventArgs args)
        {
            try
            {
                await mqueryManager.OnQueryReceivedAsync(args, mpluginConfig);
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackException(ex, "OnQueryReceived Failed", null, null);
            }
        }

        protected override void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
            LoggerRegistryConfig.Log.Debug($"OnQueryCancelled");
            mqueryManager.OnQueryCancelled(args);
        }
        protected override void Dispose(bool disposing)
        {
            // EntitiesRemoved is not unsubscribed here.
            Engine.EntitiesInvalidated -= EngineOnEntitiesInvalidated;
            AppDomain.CurrentDomain.AssemblyResolve -= OnCurrentDomainAssemblyResolve;
        }

        private void OnEntitiesRemoved(object sender, EntitiesRemovedEventArgs e)
        {
            // If a camera is removed from the system, stop search and remove from db
            try
            {
                // Only camera entities matter; other removed entity types are skipped.
                foreach (var cameraToRemove in e.Entities.Where(i => i.EntityType == EntityType.Camera))
                {
                    LoggerRegistryConfig.Log.Debug($"Camera {cameraToRemove.EntityGuid} removed from system, " + 
                        $"stop search and remove from database");
                    searchManager.RemoveCamera(cameraToRemove.EntityGuid);

                    // If the role entity cannot be read, the method returns and any later cameras
                    // in this batch are left untouched.
                    if (!(Engine.GetEntity(PluginGuid) is Role pluginRole))
                        return;
                    mpluginConfig.CameraList.Remove(cameraToRemove.EntityGuid);
                    // Writing the role config back keeps the stored camera list in step with the
                    // running searches.
                    pluginRole.SpecificConfiguration =
                        Genetec.Sdk.Entities.Utilities.SerializationHelper.SerializeToString(mpluginConfig);
                }

            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackException(ex, "Failed OnEntitiesRemoved", null, null);
            }
        }

        private void EngineOnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            try
            {
                // Local updates, such as the write in OnEntitiesRemoved, are ignored so the plugin
                // does not reload its own change.
                if (e.IsLocalUpdate)
                {
                    return;
                }
                // Only an invalidation of this plugin's own role triggers a reload.
                if (e.Entities.FirstOrDefault(x => x.EntityGuid == PluginGuid) == null)
                {
                    return;
                }
                LoggerRegistryConfig.Log.Debug("EngineOnEntitiesInvalidated");
                LoadPluginConfiguration();
                // Reload first, then refresh, so the refresh compares running searches with the
                // newest camera list.
                searchManager.RefreshCameraSearch(mpluginConfig);
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackException(ex);
            }
        }

        private void LoadPluginConfiguration()
        {
            var pluginRole = Engine.GetEntity(PluginGuid) as Role;
            if (pluginRole?.SpecificConfiguration is null)
            {
                // A missing role or empty config falls back to the default config instead of
                // failing.
                mpluginConfig = PluginConfig.GetDefaultConfig();
                mlogger.TraceWarning("Plugin configuration was null");
            }
            else
            {
                mpluginConfig =
                    Genetec.Sdk.Entities.Utilities.SerializationHelper.DeserializeFromString<PluginConfig>(
                        pluginRole.SpecificConfiguration);
                mlogger.TraceInformation("Plugin configuration was loaded succesfully");
            }

            //Start timer to send alive message daily
            aliveTimer.Elapsed -= ExecuteEveryDayMethod;
            aliveTimer.Elapsed += ExecuteEveryDayMethod;
            aliveTimer.Enabled = true;
        }

        #endregion


        // Method to be executed every 24 hours
        private void ExecuteEveryDayMethod(Object source, ElapsedEventArgs e)
        {
            //send alive messsage daily
            TrackerFactory.Instance.TrackEvent("Search session running", "CameraCount", mpluginConfig.CameraList.Count);
        }


        private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // An assembly display name is "Name, Version=..., ..."; only the part before the
                // first comma is kept, e.g. "Foo, Version=1.0" gives Foo.dll.
                int index = args.Name.Contains(",")
                    ? args.Name.IndexOf(",", StringComparison.Ordinal)
                    : args.Name.Length;
                if (directory != null)
                {
                    string assemblyFile = Path.Combine(directory, args.Name.Substring(0, index) + ".dll");
                    if (System.IO.File.Exists(assemblyFile))
                    {
                        return Assembly.LoadFrom(assemblyFile);
                    }
                }
            }
            catch
            {
                // Returning null lets the runtime go on with its normal failure for the unresolved
                // assembly.
                return null;
            }
            return null;
        }

        [UserCommand("ForensicSearch Plugin")]
        [DebugMethod(DisplayName = "First debug method")]
        public string DebugMethodOne()
        {
            var logMessageToDisplay = new StringBuilder("Starting execution of the first debug method");

            return logMessageToDisplay.ToString();
        }

        [UserCommand("ForensicSearch Plugin")]
        [DebugMethod(DisplayName = "Modify Plugin Config from Server")]
        public string ModifyPluginConfigFromServer()
        {
            var pluginRole = Engine.GetEntity(PluginGuid) as Role;
            if (pluginRole is null)
            {
                return "Error";
            }
            // Writes a freshly built config, not the default one, through the transaction manager.
            var pluginD = new PluginConfig();
            Engine.TransactionManager.QueueUpdate(() =>
            {
                pluginRole.SpecificConfiguration = SerializationHelper.SerializeToString(pluginD);
            });
            return "Success";

        }
        [UserCommand("ForensicSearch Plugin")]
        [DebugMethod(DisplayName = "TestCE")]
        public string DebugMethodTwo()
        {
            var updateMessage = new CEPluginUpdate();

            mbroadcastManager.BroadcastMessage(updateMessage);

            return "CE " + mpluginConfig.CommunicationEvent.ToString();
        }

    }
}
