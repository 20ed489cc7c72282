/*
 * Registers a plugin communication custom event with the system configuration, stores its number
 * in the plugin Role's serialized configuration, and then sends plugin updates by triggering that
 * event with a serialized message as its payload. InitializeAsync must finish before
 * BroadcastMessage is called, because customEvent stays 0 until the event is created.
 */
using ForensicSearchCommon;
using ForensicSearchCommon.Communication;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using SDKHelper;
using System;
using System.Threading.Tasks;

namespace ForensicSearchServer.Modules
{
    public class BroadcastManager
    {
        private readonly IEngine engine;
        private readonly Guid pluginGuid;
        /// <summary>
        /// Event number returned by CreateUpdateCustomEventAsync; it is shared by initialization
        /// and every broadcast.
        /// </summary>
        private int customEvent;

        public BroadcastManager(IEngine engine, Guid pluginGuid)
        {
            this.engine = engine;
            this.pluginGuid = pluginGuid;
        }

        public async Task InitializeAsync()
        {
            // The event is created or updated under Globals.PluginCommEvent for the Alarm entity
            // type.
            customEvent = await engine.GetSystemConfig().CreateUpdateCustomEventAsync(Globals.PluginCommEvent, EntityType.Alarm);

            Role plugin = engine.GetEntity(pluginGuid) as Role;
            PluginConfig pluginConfig;
            // Default settings are used both when the guid does not resolve to a Role and when the
            // Role has no stored configuration.
            if (plugin?.SpecificConfiguration == null)
            {
                pluginConfig = PluginConfig.GetDefaultConfig();
            }
            else
            {
                pluginConfig = SerializationHelper.DeserializeFromString<PluginConfig>(plugin.SpecificConfiguration);
            }
            pluginConfig.CommunicationEvent = customEvent;
            // With no Role to hold it, the configuration is not saved; the event number is still
            // kept here for BroadcastMessage.
            if (plugin != null)
            {
                plugin.SpecificConfiguration = SerializationHelper.SerializeToString(pluginConfig);
            }
        }

        public void BroadcastMessage(CEPluginUpdate message)
        {
            // The message is serialized to a string and raised as the event's payload, with the
            // plugin's guid as the source.
            engine.ActionManager.TriggerCustomEvent(pluginGuid, customEvent, SerializationHelper.SerializeToString(message));
        }
    }
}
