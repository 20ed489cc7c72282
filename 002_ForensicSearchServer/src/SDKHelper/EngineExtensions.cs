using System.Linq;
using System.Threading.Tasks;
using Genetec.Sdk;
using Genetec.Sdk.Entities;

namespace SDKHelper
{
    /// <summary>
    /// Shortcuts to the system configuration and its custom events.
    /// </summary>
    public static class EngineExtensions
    {
        public static SystemConfiguration GetSystemConfig(this IEngine engine)
        {
            return engine.GetEntity(SystemConfiguration.SystemConfigurationGuid) as SystemConfiguration;
        }

        /// <summary>
        /// Returns the id of the custom event with this name, creating it with the next free id
        /// when the system has none yet.
        /// </summary>
        public static Task<int> CreateUpdateCustomEventAsync(this SystemConfiguration configuration, string name, EntityType sourceEntityType)
        {
            var customEvents = configuration.CustomEventService.CustomEvents;
            var existing = customEvents.FirstOrDefault(c => c.Name == name);
            if (existing != null)
            {
                return Task.FromResult(existing.Id);
            }
            var id = customEvents.Count == 0 ? 1 : customEvents.Max(c => c.Id) + 1;
            configuration.CustomEventService.Add(new CustomEvent(id, name, sourceEntityType));
            return Task.FromResult(id);
        }
    }
}
