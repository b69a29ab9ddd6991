/*
 * Works on trees of IHierarchical items linked by ParentId, where a null or -1 parent marks a
 * root. PartitionHierarchy takes the requested ids and adds every ancestor of each, giving a
 * subset closed upward. CalculateOrderedCollections splits that subset into roots and a
 * parent-to-children lookup, both sorted by SiblingPosition. The stack-based depth-first walks
 * then visit those collections in pre-order. GetTopMostItemIds prunes the walk at the first
 * requested item on each branch, while FillAndOrderHierarchy flattens the whole subset in tree
 * order.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Helpers
{
    public static class HierarchicalHelper
    {
        /// <summary>
        /// Get the ids of items with no parents, or those with no included ancestor
        /// </summary>
        public static List<int> GetTopMostItemIds(IEnumerable<IHierarchical> fullHierarchy, IEnumerable<int> itemIds)
        {
            // Ancestors are added so the walk can start from real roots and reach each requested
            // item through its parents.
            PartitionHierarchy(fullHierarchy, itemIds).CalculateOrderedCollections(out var orderedTopMostItems, out var orderedItemsForParent);

            var itemsSet = itemIds.ToHashSet();

            var result = new List<int>();

            // Example: chain 1 → 2 → 3 with itemIds {2, 3}: the walk visits 1 (not requested,
            // continue), then 2 (requested, added, returns false), so 3 is never visited and the
            // result is [2].
            DepthFirstTraversalWithConditional(orderedTopMostItems, orderedItemsForParent, 
                element =>
                {
                    if (itemsSet.Contains(element.HierarchicalId))
                    {
                        result.Add(element.HierarchicalId);
                        return false;
                    }

                    return true;
                });
            
            return result;
        }

        public static IEnumerable<IHierarchical> FillAndOrderHierarchy(IEnumerable<IHierarchical> fullHierarchy, IEnumerable<int> itemIds)
        {
            return PartitionHierarchy(fullHierarchy, itemIds).OrderHierarchy();
        }

        private static Dictionary<int, IHierarchical> PartitionHierarchy(IEnumerable<IHierarchical> fullHierarchy, IEnumerable<int> itemIds)
        {
            var result = new Dictionary<int, IHierarchical>();

            // Duplicate HierarchicalId values make ToDictionary throw ArgumentException.
            var hierarchyDictionary = fullHierarchy?.ToDictionary(x => x.HierarchicalId);

            foreach (var itemId in itemIds)
            {
                // Ids already present, whether repeated in itemIds or added earlier as an
                // ancestor, are skipped, which also keeps Add from throwing on a duplicate key.
                if (result.ContainsKey(itemId))
                {
                    continue;
                }

                var item = hierarchyDictionary.GetValueForKey(itemId);
                // Ids that resolve to no item are dropped and never reach the result.
                if (item == null)
                {
                    continue;
                }
                
                result.Add(itemId, item);

                var parentId = item.ParentId;

                // The climb stops at a root (ParentId null or -1) or at an ancestor already
                // collected, whose own chain is already present.
                while (parentId.HasValue && parentId != -1 && !result.ContainsKey(parentId.Value))
                {
                    // The indexer throws KeyNotFoundException when a parent id is absent from
                    // fullHierarchy, so every referenced parent must be in it.
                    var parent = hierarchyDictionary[parentId.Value];
                    result.Add(parent.HierarchicalId, parent);
                    parentId = parent.ParentId;
                }
            }

            return result;
        }

        private static List<IHierarchical> OrderHierarchy(this Dictionary<int, IHierarchical> hierarchy)
        {
            hierarchy.CalculateOrderedCollections(out var orderedTopMostItems, out var orderedItemsForParent);

            return AddChildrenRecursive(orderedTopMostItems, orderedItemsForParent);
        }

        private static void CalculateOrderedCollections(
            this Dictionary<int, IHierarchical> hierarchy, 
            out List<IHierarchical> orderedTopMostItems, 
            out Dictionary<int, List<IHierarchical>> orderedItemsForParent)
        {
            var (topMostItems, childItems) = hierarchy.Select(x => x.Value).ToList().Partition(x => !x.ParentId.HasValue || x.ParentId == -1);

            orderedTopMostItems = topMostItems.OrderBy(x => x.SiblingPosition).ToList();
            
            // Sorting before grouping keeps each parent's children in SiblingPosition order,
            // because GroupBy preserves source order within a group; ParentId is non-null here
            // since null-parent items went to the roots.
            orderedItemsForParent = childItems.OrderBy(x => x.SiblingPosition).GroupBy(x => x.ParentId!.Value).ToDictionary(x => x.Key, x => x.ToList());
        }

        public static List<T> AddChildrenRecursive<T>(IEnumerable<T> roots, Dictionary<int, List<T>> valuesLookupByImmediateParent) where T : IHierarchical
        {
            var result = new List<T>();

            // Nodes come out in pre-order. Siblings are pushed in reverse so that they come out in
            // their list order.
            DepthFirstTraversal(roots, valuesLookupByImmediateParent, result.Add);
            
            return result;
        }

        public static List<T> GetChildrenRecursive<T>(this T root, Dictionary<int, List<T>> valuesLookupByImmediateParent) where T : IHierarchical
        {
            return GetChildrenRecursive([root], valuesLookupByImmediateParent);
        }


        public static List<T> GetChildrenRecursive<T>(IEnumerable<T> roots, Dictionary<int, List<T>> valuesLookupByImmediateParent) where T : IHierarchical
        {
            var result = new List<T>();
            // Returns only descendants: a root is excluded even when it is also a descendant of
            // another root, with membership decided by T's default equality.
            var rootSet = new HashSet<T>(roots);
            
            DepthFirstTraversal(roots, valuesLookupByImmediateParent, element =>
            {
                if (!rootSet.Contains(element))
                {
                    result.Add(element);
                }
            });

            return result;
        }

        private static void DepthFirstTraversal<T>(IEnumerable<T> roots, Dictionary<int, List<T>> valuesLookupByImmediateParent, Action<T> action) where T : IHierarchical
        {
            var stack = new Stack<T>();
            // Pushing the roots in reverse makes the first root pop first.
            roots.Reverse().ForEach(stack.Push);
            
            while (stack.Count > 0)
            {
                var university = stack.Pop();
                
                action(university);

                if (valuesLookupByImmediateParent.TryGetValue(university.HierarchicalId, out var children))
                {
                    // Enumerable.Reverse is called explicitly because List<T>.Reverse() reverses
                    // in place and returns void, which would reorder the shared lookup.
                    Enumerable.Reverse(children).ForEach(stack.Push);
                }
            }
        }

        private static void DepthFirstTraversalWithConditional<T>(IEnumerable<T> roots, Dictionary<int, List<T>> valuesLookupByImmediateParent, Func<T, bool> predicate) where T : IHierarchical
        {
            var stack = new Stack<T>();
            roots.Reverse().ForEach(stack.Push);

            while (stack.Count > 0)
            {
                var university = stack.Pop();

                // When the predicate returns false, that element's subtree is skipped but its
                // siblings are still visited; the predicate runs once per visited element, before
                // the lookup.
                if (predicate(university) && valuesLookupByImmediateParent.TryGetValue(university.HierarchicalId, out var children))
                {
                    Enumerable.Reverse(children).ForEach(stack.Push);
                }
            }
        }

        /// <summary>
        /// Visits the nodes below a single root level by level, with each node's children in list
        /// order.
        /// </summary>
        private static void BreadthFirstTraversal<T>(T root, Dictionary<int, List<T>> valuesLookupByImmediateParent, Action<T> action) where T : IHierarchical
        {
            var queue = new Queue<T>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                var university = queue.Dequeue();
                action(university);

                if (valuesLookupByImmediateParent.TryGetValue(university.HierarchicalId, out var children))
                {
                    children.ForEach(queue.Enqueue);
                }
            }
        }
    }
}
