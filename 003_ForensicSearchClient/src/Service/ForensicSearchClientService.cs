/*
 * Finds the forensic search role once in Initialize, loads its PluginConfig from the role's
 * specific configuration, and then keeps that config current from engine events. Until Initialize
 * runs, pluginConfig holds the default config. When the role is invalidated, the config is
 * reloaded and ConfigChanged is raised. When a custom event from the role carries the config's
 * CommunicationEvent id, its message is deserialized and raised as NotificationCustomEvent.
 */
namespace ForensicSearchClient.Service
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using ForensicSearchClient.Service.Events;
    using ForensicSearchCommon;
    using ForensicSearchCommon.Communication;
    using Genetec.Sdk;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Entities.Utilities;
    using Genetec.Sdk.Events;
    using Genetec.Sdk.Queries;
    using Genetec.Sdk.Workspace;
    using Telvonex.LoggerRegistryConfig;

    /// <summary>
    /// Follows the forensic search role for the client: the cameras in its configuration, changes
    /// to that configuration, and the custom event (PluginConfig.CommunicationEvent) that the
    /// server raises with a CEPluginUpdate.
    /// </summary>
    public class ForensicSearchClientService : IForensicSearchClientService
    {
        private Engine engine;
        private Role role;
        private PluginConfig pluginConfig = PluginConfig.GetDefaultConfig();

        public event EventHandler<ForensicSearchClientServiceCeEventArgs> NotificationCustomEvent;

        public event EventHandler<ConfigEventArgs> ConfigChanged;

        public void Initialize(Workspace workspace)
        {
            engine = workspace.Sdk;
            var query = (EntityConfigurationQuery)engine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration);
            query.EntityTypeFilter.Add(EntityType.Role);
            // The entity configuration query runs synchronously and keeps the first role whose
            // subtype is the plug-in's Guid. When none matches, role stays null and only the
            // default config is used.
            role = query.EndQuery(query.BeginQuery(null, null)).Data.Rows.Cast<DataRow>()
                .Select(row => engine.GetEntity((Guid)row["Guid"]) as Role)
                .FirstOrDefault(r => r?.SubType == Globals.ForensicSearchPluginGuid);
            LoadConfiguration();
            engine.EntitiesInvalidated += OnEntitiesInvalidated;
            engine.EventReceived += OnEventReceived;
            // Limits the event filter to custom events, the only kind OnEventReceived handles.
            engine.SetEventFilter(new List<EventType> { EventType.CustomEvent });
        }

        public List<Guid> GetConfiguredCameras()
        {
            // Returns a copy, so callers can change the list without touching the loaded config.
            return new List<Guid>(pluginConfig.CameraList);
        }

        public void Dispose()
        {
            // Dispose only unsubscribes; if Initialize never ran, engine is null and nothing
            // happens.
            if (engine != null)
            {
                engine.EntitiesInvalidated -= OnEntitiesInvalidated;
                engine.EventReceived -= OnEventReceived;
            }
        }

        private void LoadConfiguration()
        {
            pluginConfig = string.IsNullOrWhiteSpace(role?.SpecificConfiguration)
                ? PluginConfig.GetDefaultConfig()
                : SerializationHelper.DeserializeFromString<PluginConfig>(role.SpecificConfiguration);
        }

        private void OnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            // Ignores invalidations that do not include the role; with no role found, the config
            // is never reloaded.
            if (role == null || e.Entities.All(x => x.EntityGuid != role.Guid))
            {
                return;
            }

            LoadConfiguration();
            // Handlers receive the newly loaded instance, which replaced the previous one rather
            // than updating it in place.
            ConfigChanged?.Invoke(this, new ConfigEventArgs(pluginConfig));
        }

        private void OnEventReceived(object sender, EventReceivedEventArgs e)
        {
            // Both the source and the event id must match, so custom events from other entities or
            // with other ids are dropped.
            if (e.Event is CustomEventInstance customEvent && role != null && customEvent.SourceGuid == role.Guid
                && customEvent.Id.EventId == pluginConfig.CommunicationEvent)
            {
                Log.Debug("Custom event from the role: " + customEvent.Message);
                NotificationCustomEvent?.Invoke(this, new ForensicSearchClientServiceCeEventArgs(
                    SerializationHelper.DeserializeFromString<CEPluginUpdate>(customEvent.Message)));
            }
        }
    }
}
