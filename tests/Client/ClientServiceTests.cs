/*
 * Tests the client service as it runs inside a workspace built over an in-memory Engine. A service
 * registered with the workspace is fetched back through its interface. One test checks that the
 * service reports the cameras of the forensic search role, ignores other roles, and raises
 * ConfigChanged when that role's configuration changes. The other checks that a broadcast from the
 * role's BroadcastManager reaches NotificationCustomEvent while a custom event with a different
 * number does not.
 */
using System;
using System.Collections.Generic;
using ForensicSearchClient.Service;
using ForensicSearchClient.Service.Events;
using ForensicSearchCommon;
using ForensicSearchCommon.Communication;
using ForensicSearchServer.Modules;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace;
using Xunit;

namespace Tests.Client
{
    // The service as the workspace holds it (the windows themselves need WPF, which Mono lacks).
    public class ClientServiceTests
    {
        private readonly Guid camera1 = Guid.NewGuid();
        private readonly Guid camera2 = Guid.NewGuid();
        private readonly Engine engine = new Engine();

        /// <summary>
        /// The configuration is stored serialised in SpecificConfiguration, where the service reads
        /// it; the subtype decides whether the role counts as the forensic search plugin.
        /// </summary>
        private Role AddRole(Guid subType, PluginConfig config)
        {
            return engine.AddEntity(new Role(Guid.NewGuid(), "Role") { SubType = subType, SpecificConfiguration = SerializationHelper.SerializeToString(config) });
        }

        private IForensicSearchClientService Service()
        {
            var workspace = new Workspace(engine);
            workspace.Services.Register(new ForensicSearchClientService());
            return workspace.Services.Get<IForensicSearchClientService>();
        }

        [Fact]
        public void ServiceFollowsTheForensicRolesCamerasAndItsConfigurationChanges()
        {
            // A role with a random subtype holds camera2, so the first assertion shows that
            // cameras of roles other than the plugin's are left out.
            AddRole(Guid.NewGuid(), new PluginConfig { CameraList = new List<Guid> { camera2 } });
            var role = AddRole(Globals.ForensicSearchPluginGuid, new PluginConfig { CameraList = new List<Guid> { camera1 } });
            var service = Service();
            var changes = new List<ConfigEventArgs>();
            service.ConfigChanged += (s, e) => changes.Add(e);

            Assert.Equal(new[] { camera1 }, service.GetConfiguredCameras());

            // The change is made through the engine, and the test expects exactly one
            // ConfigChanged event carrying the new two-camera list.
            engine.UpdateFromDirectory(role.Guid, r => ((Role)r).SpecificConfiguration = SerializationHelper.SerializeToString(new PluginConfig { CameraList = new List<Guid> { camera1, camera2 } }));

            Assert.Equal(new[] { camera1, camera2 }, Assert.Single(changes).NewPluginConfig.CameraList);
            Assert.Equal(new[] { camera1, camera2 }, service.GetConfiguredCameras());
        }

        [Fact]
        public void TheRolesBroadcastReachesTheServiceAndOtherCustomEventsDoNot()
        {
            var role = AddRole(Globals.ForensicSearchPluginGuid, PluginConfig.GetDefaultConfig());
            var service = Service();
            var updates = new List<CEPluginUpdate>();
            service.NotificationCustomEvent += (s, e) => updates.Add(e.Update);
            var broadcaster = new BroadcastManager(engine, role.Guid);
            // The event number is read from the role's saved configuration only after
            // initialisation has finished, so the wait must come first.
            broadcaster.InitializeAsync().Wait();
            int saved = SerializationHelper.DeserializeFromString<PluginConfig>(role.SpecificConfiguration).CommunicationEvent;

            // This event uses the saved number plus one, so it must not reach the service; the
            // single update asserted below comes from the broadcast.
            engine.ActionManager.TriggerCustomEvent(role.Guid, saved + 1, SerializationHelper.SerializeToString(new CEPluginUpdate()));
            broadcaster.BroadcastMessage(new CEPluginUpdate { PluginId = role.Guid, Status = "Updated" });

            Assert.Equal("Updated", Assert.Single(updates).Status);
        }
    }
}
