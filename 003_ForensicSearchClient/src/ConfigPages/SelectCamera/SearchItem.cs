/*
 * Pairs an entity found by a camera search with whether its search-mode tree node opens expanded.
 */
namespace ForensicSearchClient.ConfigPages.SelectCamera
{
    using Genetec.Sdk.Entities;

    public class SearchItem
    {
        public SearchItem(Entity entity, bool isExpand)
        {
            this.Entity = entity;
            this.IsExpand = isExpand;
        }

        public Entity Entity { get; set; }

        public bool IsExpand { get; set; }
    }
}
