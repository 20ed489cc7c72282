using System;
using System.Threading.Tasks;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using Telvonex.LoggerRegistryConfig;

namespace SDKHelper.Services
{
    /// <summary>
    /// Loads the cameras and video units into the engine's entity cache once, so that later
    /// GetEntity calls do not wait on the directory.
    /// </summary>
    public sealed class EntityPrefetchSingletonService
    {
        public static EntityPrefetchSingletonService Instance { get; } = new EntityPrefetchSingletonService();

        private EntityPrefetchSingletonService()
        {
        }

        public async Task PreloadEntitiesAsync(ReportManager reportManager)
        {
            var query = (EntityConfigurationQuery)reportManager.CreateReportQuery(ReportType.EntityConfiguration);
            query.EntityTypeFilter.Add(EntityType.Camera);
            query.EntityTypeFilter.Add(EntityType.VideoUnit);
            var result = await Task.Factory.FromAsync(query.BeginQuery, query.EndQuery, null);
            Log.Debug($"Preloaded {result.Data.Rows.Count} entities");
        }
    }
}
