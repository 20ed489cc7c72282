/*
 * Exposes debug commands for the plugin role, each returning a status string to the caller. One
 * writes a fresh default PluginConfig into the role's specific configuration through a queued
 * engine transaction. Another broadcasts a CEPluginUpdate to clients through the shared broadcast
 * manager and reports the current communication event setting.
 */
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
using ForensicSearchCommon.Logging;
using ForensicSearchServer.Modules;
using ForensicSearchServer.Persistence.Modules;
using Genetec.Sdk;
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
using Genetec.Sdk.Entities.Utilities;

namespace ForensicSearchServer
{
    /// <summary>
    /// Broadcasting to the clients and the role's debug user commands.
    /// </summary>
    public partial class PluginModule
    {
        /// <summary>
        /// Shared with the broadcasting code; it must be assigned before DebugMethodTwo runs,
        /// because that command calls it directly.
        /// </summary>
        private BroadcastManager mbroadcastManager;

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
            // The as-cast yields null both when no entity matches PluginGuid and when the entity
            // is not a Role, so both cases return "Error".
            var pluginRole = Engine.GetEntity(PluginGuid) as Role;
            if (pluginRole is null)
            {
                return "Error";
            }
            var newConfig = new PluginConfig();
            // The assignment runs inside the queued update rather than here, so "Success" means
            // the change was queued, not that it was already applied.
            Engine.TransactionManager.QueueUpdate(() =>
            {
                pluginRole.SpecificConfiguration = SerializationHelper.SerializeToString(newConfig);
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
