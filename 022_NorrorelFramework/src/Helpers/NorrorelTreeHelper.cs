/*
 * Flattens an unordered set of tree nodes into one list in depth-first order. Nodes are first
 * grouped by parent and sorted by sibling position, then walked from the top-level nodes down. The
 * result always starts with a placeholder node, and each reached node comes right before its
 * descendants.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Helpers
{
    /// <summary>
    /// Helper for <see cref="NorrorelTreeNode"/> trees.
    /// </summary>
    public static class NorrorelTreeHelper
    {
        /// <summary>
        /// Reorder children inside Parents collections.
        /// </summary>
        public static List<NorrorelTreeNode> OrderHierarchy(IEnumerable<NorrorelTreeNode> unOrderedHierarchy)
        {
            // Nodes with HierarchicalId 0 are dropped here, and a ParentNodeId of 0 marks a
            // top-level node.
            CalculateOrderedCollections(unOrderedHierarchy, out List<NorrorelTreeNode> orderedTopMostItems, out Dictionary<int, List<NorrorelTreeNode>> orderedItemsByParentNodeId);

            return AddChildrenRecursive(orderedTopMostItems, orderedItemsByParentNodeId);
        }

        private static void CalculateOrderedCollections(IEnumerable<NorrorelTreeNode> unOrderedHierarchy, out List<NorrorelTreeNode> orderedTopMostItems, out Dictionary<int, List<NorrorelTreeNode>> orderedItemsByParentNodeId)
        {
            (List<NorrorelTreeNode> topMostItems, List<NorrorelTreeNode> orderedItemsWithParents) = unOrderedHierarchy.Where(x => x.HierarchicalId != 0).Partition(x => x.ParentNodeId == 0);

            orderedTopMostItems = topMostItems.OrderBy(x => x.SiblingPosition).ToList();

            // Sorting before grouping keeps each parent's children in SiblingPosition order, since
            // GroupBy keeps source order within a group.
            orderedItemsByParentNodeId = orderedItemsWithParents.OrderBy(x => x.SiblingPosition)
                .GroupBy(x => x.ParentNodeId)
                .ToDictionary(x => x.Key, x => x.ToList());
        }

        private static List<NorrorelTreeNode> AddChildrenRecursive(List<NorrorelTreeNode> topMostItems, Dictionary<int, List<NorrorelTreeNode>> orderedItemsByParentNodeId)
        {
            List<NorrorelTreeNode> result = [new NorrorelTreeNode(0, 0, -1, 0)];

            var stack = new Stack<NorrorelTreeNode>();
            // Pushing in reverse makes the lowest sibling position pop first; e.g. top nodes A(1),
            // B(2), with A's children D(1), C(2), give [placeholder, A, D, C, B].
            for (int i = topMostItems.Count - 1; i >= 0; i--)
            {
                stack.Push(topMostItems[i]);
            }

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                result.Add(current);
                // A node whose parent is never emitted is never reached, so it is left out of the
                // result.
                if (orderedItemsByParentNodeId.TryGetValue(current.NodeId, out var children))
                {
                    for (int i = children.Count - 1; i >= 0; i--)
                    {
                        stack.Push(children[i]);
                    }
                }
            }

            return result;
        }

    }
}
