/*
 * Walks a site hierarchy held as a dictionary of ListSite keyed by HierarchicalId, where each
 * entry points to its parent through ParentId. GetParents climbs from an entity to the root, and
 * GetChildren descends depth-first. Build it with Create, or set EntitiesById before calling
 * either method.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class HierarchyHelper
    {
        public Dictionary<int, ListSite> EntitiesById { get; set; }

        public HierarchyHelper()
        {
        }

        private HierarchyHelper(List<ListSite> entities)
        {
            // ToDictionary throws if two sites share a HierarchicalId.
            EntitiesById = entities.ToDictionary(x => x.HierarchicalId);
        }
        
        public List<int> GetParentsWithoutBase(int entityId, bool reverse = true, bool includingMe = true)
        {
            // Runs the same walk as GetParents, then drops every id equal to -1.
            return GetParents(entityId, reverse, includingMe).Where(x => x !=-1).ToList();
        }
        
        public List<int> GetParents(int entityId, bool reverse = true, bool includingMe = true)
        {
            var hierarchy = new List<int>();

            if (includingMe)
            {
                hierarchy.Add(entityId);
            }

            // Throws KeyNotFoundException if the id, or any parent id reached, is missing from the
            // dictionary.
            var entity = EntitiesById[entityId];

            while (entity.ParentId.HasValue)
            {
                hierarchy.Add(entity.ParentId.Value);
                
                entity = EntitiesById[entity.ParentId.Value];
            }

            // For site 3 under 2 under 1, the list 3, 2, 1 becomes 1, 2, 3, root first.
            if (reverse)
            {
                hierarchy.Reverse();
            }

            return hierarchy;
        }
        
        public List<int> GetChildren(int entityId, bool includingMe = true)
        {
            var hierarchy = new List<int>();

            if (includingMe)
            {
                hierarchy.Add(entityId);
            }

            GetChildrenRecursive(entityId, hierarchy);

            return hierarchy;
        }

        private void GetChildrenRecursive(int entityId, List<int> hierarchy)
        {
            // Each call scans every entity. Children are added before their own descendants,
            // giving pre-order.
            foreach (var childId in EntitiesById.Values.Where(x => x.ParentId == entityId).Select(x => x.HierarchicalId))
            {
                hierarchy.Add(childId);
                GetChildrenRecursive(childId, hierarchy);
            }
        }

        public static HierarchyHelper Create(List<ListSite> entities)
        {
            return new HierarchyHelper(entities);
        }
    }
}
