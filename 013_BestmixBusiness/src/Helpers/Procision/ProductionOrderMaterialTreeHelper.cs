/*
 * Builds and queries the material tree of a production order, in which other production orders can
 * be nested as ingredients. BuildTreeFromConstraints reads the main order's material constraints
 * and hands them to DepthFirstBuildTree. That method walks nested production orders with an
 * explicit stack and records two-way maps between node ids and material typed ids. Validation
 * during the build sets HasIncludedProductionOrders on the main order, and
 * GetIncludedProductionOrdersForMainProductionOrder later reads that flag together with the tree
 * stored in shared state. The remaining methods resolve nodes back to production orders, and when
 * a material occurs several times they use its first node.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.Helpers.Procision;

public static class ProductionOrderMaterialTreeHelper
{
    public static MaterialTree BuildTreeFromConstraints(int mainProductionOrderId, IDictionary<int, ProductionOrder> productionOrdersById)
    {
        var mainProductionOrder = productionOrdersById.GetValueForKey(mainProductionOrderId);
        // Calling this on the main order's own typed id also runs the validation, so a successful
        // build always marks the main order as having included production orders.
        var mainLevelMaterialTypedIds = GetIncludedMaterialsFromConstraints(mainProductionOrder.GetTypedId(), mainProductionOrder, productionOrdersById);
        DepthFirstBuildTree(mainProductionOrder, mainLevelMaterialTypedIds, productionOrdersById, GetIncludedMaterialsFromConstraints, out var tree, out var materialTypedIdByNodeId, out var nodeIdsByMaterialTypedId);
        return new MaterialTree(tree, true, materialTypedIdByNodeId, nodeIdsByMaterialTypedId);
    }

    /// <summary>
    /// Node id 0 stands for the main production order in both maps, so a lookup of id 0 resolves to
    /// it even though no node is added for it here. The stack holds (parent node, material) pairs,
    /// and the hierarchical and sort-index stacks track the open ancestor path and the next sort
    /// position at each level.
    /// </summary>
    private static void DepthFirstBuildTree(
        ProductionOrder productionOrder,
        List<NorrorelTypedId> mainLevelMaterialTypedIds,
        IDictionary<int, ProductionOrder> productionOrdersById,
        Func<NorrorelTypedId, ProductionOrder, IDictionary<int, ProductionOrder>, List<NorrorelTypedId>> getIncludedMaterials,
        out NorrorelTree tree,
        out Dictionary<int, NorrorelTypedId> materialTypedIdByNodeId,
        out Dictionary<NorrorelTypedId, List<int>> nodeIdsByMaterialTypedId)
    {
        var mainProductionOrderTypedId = productionOrder.GetTypedId();
        tree = new NorrorelTree();
        materialTypedIdByNodeId = new Dictionary<int, NorrorelTypedId>()
        {
            { 0, mainProductionOrderTypedId },
        };
        nodeIdsByMaterialTypedId = new Dictionary<NorrorelTypedId, List<int>>()
        {
            { mainProductionOrderTypedId, new List<int>() { 0 } },
        };

        // With no top-level materials, the tree and the maps hold only the entry for node 0.
        if (mainLevelMaterialTypedIds.Count == 0)
        {
            return;
        }

        var currentParentNodeId = -1;
        var hierarchicalStack = new List<int>();
        var sortIndexStack = new Stack<int>();
        sortIndexStack.Push(0);
        var stack = new Stack<(int ParentNodeId, NorrorelTypedId MaterialTypedId)>();
        // The items are pushed in reverse so that they pop in list order. For the list [A, B, C],
        // A pops first and gets sort index 0.
        for (var i = mainLevelMaterialTypedIds.Count - 1; i >= 0; i--)
        {
            stack.Push((0, mainLevelMaterialTypedIds[i]));
        }

        while (stack.Count > 0)
        {
            var (parentNodeId, materialTypedId) = stack.Pop();

            // Sibling runs come off the stack together, so the level bookkeeping only changes when
            // the parent changes.
            if (parentNodeId != currentParentNodeId)
            {
                var parent = tree.TreeNodeByNodeId.GetValueForKey(parentNodeId) ?? throw new InvalidOperationException($"The parent {nameof(NorrorelTreeNode)} with id {parentNodeId} could not be found.");
                var parentHierarchicalId = parent.HierarchicalId;
                var hierarchicalIndex = hierarchicalStack.IndexOf(parentHierarchicalId);
                // A parent that is already on the path means that the walk has come back up to an
                // ancestor. All deeper levels are dropped, along with their sort counters. For
                // example, with the path [H0, H1] and a return to H0, popCount is 1, and the next
                // sibling under H0 continues from H0's counter.
                if (hierarchicalIndex != -1)
                {
                    var popCount = hierarchicalStack.Count - (hierarchicalIndex + 1);
                    hierarchicalStack.RemoveRange(hierarchicalIndex + 1, popCount);
                    for (var i = 0; i < popCount; i++)
                    {
                        sortIndexStack.Pop();
                    }
                }
                else
                {
                    // A parent that has not been seen opens a new level, whose children start at
                    // sort index 0.
                    hierarchicalStack.Add(parentHierarchicalId);
                    sortIndexStack.Push(0);
                }

                currentParentNodeId = parentNodeId;
            }

            var sortIndex = sortIndexStack.Pop();

            var nodeIdsForMaterialTypedIds = nodeIdsByMaterialTypedId.GetOrAddValueForKey(materialTypedId, () => new List<int>());
            NorrorelTreeNode currentTreeNode;
            // A material that already appears in the tree gets its new node linked to the node
            // where it first appeared, but it is still expanded again below.
            if (nodeIdsForMaterialTypedIds.Any())
            {
                var symbolicParent = tree.TreeNodeByNodeId.GetValueForKey(nodeIdsForMaterialTypedIds.First());
                currentTreeNode = tree.AddSingleNode(parentNodeId, sortIndex, symbolicParent);
            }
            else
            {
                currentTreeNode = tree.AddSingleNode(parentNodeId, sortIndex);
            }

            // This advances the counter for the current level, so the next sibling gets sortIndex
            // + 1.
            sortIndexStack.Push(sortIndex + 1);
            materialTypedIdByNodeId.Add(currentTreeNode.NodeId, materialTypedId);
            nodeIdsForMaterialTypedIds.Add(currentTreeNode.NodeId);

            if (HasIncludedMaterials(materialTypedId))
            {
                // A node whose hierarchical id is already on the open ancestor path stops the
                // build instead of expanding forever.
                if (hierarchicalStack.Contains(currentTreeNode.HierarchicalId))
                {
                    throw new NorrorelException(NorrorelExceptionCode.DomainException, "Formula loop detected.");
                }

                // The main order is passed on every call, so that validation always flags the main
                // order and not the nested one.
                var childMaterialTypedIds = getIncludedMaterials(materialTypedId, productionOrder, productionOrdersById);
                if (childMaterialTypedIds.Any())
                {
                    // Children are pushed in reverse so that they are visited in constraint order.
                    for (var i = childMaterialTypedIds.Count - 1; i >= 0; i--)
                    {
                        stack.Push((currentTreeNode.NodeId, childMaterialTypedIds[i]));
                    }
                }
            }
        }
    }

    private static bool HasIncludedMaterials(NorrorelTypedId typedId)
    {
        return typedId.DomainTypeName == BestmixDomainType.ProductionOrder.Name;
    }

    /// <summary>
    /// The direct constraints come first, and then the added constraints that do not already
    /// appear. For example, constraints [A, B] with added [B, C, C] give [A, B, C], because Except
    /// also removes duplicates within the added list.
    /// </summary>
    private static List<NorrorelTypedId> GetIncludedMaterialsFromConstraints(NorrorelTypedId materialTypedId, ProductionOrder mainProductionOrder, IDictionary<int, ProductionOrder> productionOrdersById)
    {
        var productionOrder = ValidateIncludedProductionOrder(materialTypedId, mainProductionOrder, productionOrdersById);
        var childMaterialTypedIds = productionOrder.ProductionOrderMaterialConstraints.Select(x => x.MaterialTypedId).ToList();
        if (productionOrder.ProductionOrderAddedMaterialConstraints.Any())
        {
            var addedChildMaterialTypedIds = productionOrder.ProductionOrderAddedMaterialConstraints.Select(x => x.MaterialTypedId).Except(childMaterialTypedIds).ToList();
            childMaterialTypedIds.AddRange(addedChildMaterialTypedIds);
        }

        return childMaterialTypedIds;
    }

    /// <summary>
    /// This throws for any material that is not a production order, and for an id missing from the
    /// dictionary.
    /// </summary>
    private static ProductionOrder ValidateIncludedProductionOrder(NorrorelTypedId materialTypedId, ProductionOrder mainProductionOrder, IDictionary<int, ProductionOrder> productionOrdersById)
    {
        if (materialTypedId.DomainTypeName != BestmixDomainType.ProductionOrder.Name ||
            !productionOrdersById.TryGetValue(materialTypedId.Id, out var productionOrder))
        {
            throw new InvalidOperationException("Can not traverse tree for ProductionOrder");
        }

        mainProductionOrder.HasIncludedProductionOrders = true;
        return productionOrder;
    }

    /// <summary>
    /// A main order takes its list from the stored tree. Any other order takes the direct child
    /// nodes of its first occurrence in the given tree and keeps only those that are production
    /// orders.
    /// </summary>
    public static List<ProductionOrder> GetIncludedProductionOrders(MaterialTree tree, ProductionOrder productionOrder, IProcisionSharedState sharedState)
    {
        if (productionOrder.IsMain)
        {
            return GetIncludedProductionOrdersForMainProductionOrder(productionOrder, sharedState);
        }

        return GetChildNodesForInclude(tree, productionOrder.GetTypedId())
            .Select(x => tree.GetTypedIdForNodeId(x.NodeId, false))
            .Where(x => x.IsProductionOrder())
            .Select(x => sharedState.ProductionOrdersById[x.Id])
            .ToList();
    }

    public static List<ProductionOrder> GetIncludedProductionOrdersForMainProductionOrder(ProductionOrder mainProductionOrder, IProcisionSharedState sharedState)
    {
        // Both flags must be set. Otherwise an empty list is returned, even if a tree exists.
        if (mainProductionOrder.AllowMultilevel && mainProductionOrder.HasIncludedProductionOrders)
        {
            return sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[mainProductionOrder.Id]
                .GetMaterialTypedIds()
                .Where(x => x.IsProductionOrder())
                .Select(x => sharedState.ProductionOrdersById[x.Id])
                .ToList();
        }

        return new List<ProductionOrder>();
    }

    /// <summary>
    /// The two failure cases throw different exceptions: one when the node is not a production
    /// order, and another when its id is unknown.
    /// </summary>
    public static ProductionOrder GetProductionOrderForNodeId(int nodeId, MaterialTree tree, IDictionary<int, ProductionOrder> productionOrdersById)
    {
        var typedId = tree.GetTypedIdForNodeId(nodeId, false);
        if (typedId.DomainTypeName != BestmixDomainType.ProductionOrder.Name)
        {
            throw new InvalidOperationException("Material is not a ProductionOrder");
        }

        if (!productionOrdersById.TryGetValue(typedId.Id, out var productionOrder))
        {
            throw new KeyNotFoundException($"{nameof(NorrorelTypedId)} {typedId}");
        }

        return productionOrder;
    }

    public static int GetNodeIdForInclude(MaterialTree tree, NorrorelTypedId includeTypedId)
    {
        // When a typed id occurs at several nodes, only the first recorded node is used. That is
        // the node added earliest in depth-first order.
        return tree.GetNodeIdsForTypedId(includeTypedId)[0];
    }

    public static IEnumerable<NorrorelTreeNode> GetChildNodesForInclude(MaterialTree tree, NorrorelTypedId includeTypedId)
    {
        var includeNodeId = GetNodeIdForInclude(tree, includeTypedId);
        return tree.GetTreeNodesForInclude(includeNodeId);
    }
}
