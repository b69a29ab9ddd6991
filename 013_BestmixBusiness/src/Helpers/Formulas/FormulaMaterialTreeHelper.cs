/*
 * Builds a MaterialTree for a formula or product by expanding its top-level materials depth first
 * into a NorrorelTree, with the main formula mapped to node 0. The four public builders differ
 * only in which list supplies the top-level materials, where the lookup of included recipes comes
 * from, which callback lists a sub-recipe's materials, and the flag passed to MaterialTree (false
 * after composition, true after constraints). DepthFirstBuildTree walks an explicit stack and
 * expands every material that is not an ingredient through that callback. It records both
 * node-to-material and material-to-nodes maps. A recipe that recurs under its own ancestors raises
 * a formula-loop exception, and a sub-recipe missing from the lookup raises a domain exception.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Formulas
{
    public static class FormulaMaterialTreeHelper
    {
        public static MaterialTree BuildTreeFromComposition(Formula mainFormula)
        {
            // ToDictionary throws if two included sub-formulas share a typed id, so duplicates
            // fail before any tree is built.
            var includedFormulasByTypedId = mainFormula.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());

            var composedTypedIds = mainFormula.Composition.Select(x => x.MaterialTypedId).ToList();
            DepthFirstBuildTree(mainFormula, composedTypedIds, includedFormulasByTypedId,
                GetIncludedMaterialsFromComposition, out var tree, out var materialTypedIdByNodeId,
                out var nodeIdsByMaterialTypedId);

            return new MaterialTree(tree, false, materialTypedIdByNodeId, nodeIdsByMaterialTypedId);
        }

        public static MaterialTree BuildTreeFromConstraints(Formula mainFormula)
        {
            var includedFormulasByTypedId = mainFormula.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());

            var constrainedTypedIds = mainFormula.MaterialConstraints.Select(x => x.MaterialTypedId).ToList();
            DepthFirstBuildTree(mainFormula, constrainedTypedIds, includedFormulasByTypedId,
                GetIncludedMaterialsFromConstraints, out var tree, out var materialTypedIdByNodeId,
                out var nodeIdsByMaterialTypedId);

            return new MaterialTree(tree, true, materialTypedIdByNodeId, nodeIdsByMaterialTypedId);
        }

        /// <summary>
        /// The caller supplies the lookup of included recipes here instead of it being taken from
        /// IncludedSubFormulas.
        /// </summary>
        public static MaterialTree BuildTreeFromComposition(Product mainFormula, IDictionary<NorrorelTypedId, RecipeBase> includedProductsByTypedId)
        {
            var composedTypedIds = mainFormula.Composition.Select(x => x.MaterialTypedId).ToList();

            // Nested recipes are expanded by GetIncludedMaterialsForProcision, which reads
            // MaterialConstraints, while only the top level comes from Composition.
            DepthFirstBuildTree(mainFormula, composedTypedIds, includedProductsByTypedId,
                GetIncludedMaterialsForProcision, out var tree, out var materialTypedIdByNodeId,
                out var nodeIdsByMaterialTypedId);

            return new MaterialTree(tree, false, materialTypedIdByNodeId, nodeIdsByMaterialTypedId);
        }

        public static MaterialTree BuildTreeFromConstraints(Product mainFormula, IDictionary<NorrorelTypedId, RecipeBase> includedProductsByTypedId)
        {
            var constrainedTypedIds = mainFormula.MaterialConstraints.Select(x => x.MaterialTypedId).ToList();

            DepthFirstBuildTree(mainFormula, constrainedTypedIds, includedProductsByTypedId,
                GetIncludedMaterialsForProcision, out var tree, out var materialTypedIdByNodeId,
                out var nodeIdsByMaterialTypedId);

            return new MaterialTree(tree, true, materialTypedIdByNodeId, nodeIdsByMaterialTypedId);
        }

        /// <summary>
        /// Iterative pre-order walk: children are pushed in reverse so they pop in list order, and
        /// each popped entry carries the node id of its parent.
        /// </summary>
        private static void DepthFirstBuildTree(Formula mainFormula, List<NorrorelTypedId> mainLevelMaterialTypedIds,
            IDictionary<NorrorelTypedId, RecipeBase> formulasByTypedId,
            Func<NorrorelTypedId, Formula, IDictionary<NorrorelTypedId, RecipeBase>, List<NorrorelTypedId>> getIncludedMaterials,
            out NorrorelTree tree, out Dictionary<int, NorrorelTypedId> materialTypedIdByNodeId,
            out Dictionary<NorrorelTypedId, List<int>> nodeIdsByMaterialTypedId)
        {
            var mainFormulaTypedId = mainFormula.GetTypedId();
            tree = new NorrorelTree();
            // Node 0 is reserved for the main formula in both maps, and every parent lookup for
            // the top-level materials resolves to it.
            materialTypedIdByNodeId = new Dictionary<int, NorrorelTypedId>
            {
                {0, mainFormulaTypedId}
            };

            nodeIdsByMaterialTypedId = new Dictionary<NorrorelTypedId, List<int>>
            {
                { mainFormulaTypedId, [0] }
            };

            // With no top-level materials the result holds only the root mapping.
            if (mainLevelMaterialTypedIds.Count == 0)
            {
                return;
            }

            var lastParentNodeId = -1;
            // Hierarchical ids of the ancestors on the current path, outermost first; used both to
            // rewind when the walk returns to a shallower parent and to detect loops.
            var lastHierarchicalNodeIds = new List<int>();

            // One next-order counter per open level, always one entry deeper than
            // lastHierarchicalNodeIds, so the top entry belongs to the current parent.
            var orderNumberByParentNodeId = new Stack<int>();
            orderNumberByParentNodeId.Push(0);

            var stack = new Stack<(NorrorelTypedId child, int parentNodeId)>(mainLevelMaterialTypedIds.Count);
            for (var i = mainLevelMaterialTypedIds.Count - 1; i >= 0; i--)
            {
                stack.Push((mainLevelMaterialTypedIds[i], 0));
            }

            while (stack.Count > 0)
            {
                var (child, parentNodeId) = stack.Pop();

                // Consecutive pops with the same parent are siblings and reuse the current path; a
                // parent change means the walk either went one level deeper or came back up.
                if (parentNodeId != lastParentNodeId)
                {
                    var parent = tree.TreeNodeByNodeId.TryGetValue(parentNodeId, out var parentNode)
                        ? parentNode
                        : throw new InvalidOperationException($"The parent {nameof(NorrorelTreeNode)} with id {parentNodeId} could not be found.");

                    var lastHierarchicalNodeId = parent.HierarchicalId;
                    var lastHierarchicalNodeIdIndex = lastHierarchicalNodeIds.IndexOf(lastHierarchicalNodeId);
                    if (lastHierarchicalNodeIdIndex != -1)
                    {
                        // Returning to an ancestor drops every deeper level. For example, the path
                        // is [root, A] and the counters are [0, 1, 2]; when the next pop has the
                        // root as its parent, one entry is removed from each, leaving the root's
                        // counter 1.
                        var hierarchicalNodeCountToRemove = lastHierarchicalNodeIds.Count - (lastHierarchicalNodeIdIndex + 1);
                        lastHierarchicalNodeIds.RemoveRange(lastHierarchicalNodeIdIndex + 1, hierarchicalNodeCountToRemove);

                        for (var i = 0; i < hierarchicalNodeCountToRemove; i++)
                        {
                            orderNumberByParentNodeId.Pop();
                        }
                    }
                    else
                    {
                        // A parent not yet on the path is the node just added, so a new level
                        // starts with order number 0.
                        lastHierarchicalNodeIds.Add(lastHierarchicalNodeId);
                        orderNumberByParentNodeId.Push(0);
                    }

                    lastParentNodeId = parentNodeId;
                }

                // The counter is popped, used and pushed back incremented, which numbers siblings
                // 0, 1, 2 in the order they were listed.
                var orderNumber = orderNumberByParentNodeId.Pop();

                var materialNodeIds =
                    nodeIdsByMaterialTypedId.GetOrAddValueForKey(child, () => new List<int>());
                NorrorelTreeNode addedNode;

                // A material that already has a node is added again under this parent, and its
                // first node is passed to AddSingleNode along with it.
                if (materialNodeIds.Count > 0)
                {
                    var firstNode = tree.TreeNodeByNodeId.GetValueForKey(materialNodeIds[0]);
                    addedNode = tree.AddSingleNode(parentNodeId, orderNumber++, firstNode);
                }
                else
                {
                    addedNode = tree.AddSingleNode(parentNodeId, orderNumber++);
                }

                orderNumberByParentNodeId.Push(orderNumber);

                materialTypedIdByNodeId.Add(addedNode.NodeId, child);
                materialNodeIds.Add(addedNode.NodeId);

                // Any typed id that is not an ingredient is treated as a sub-recipe and expanded.
                if (HasIncludedMaterials(child))
                {
                    // The check fires when the new node's HierarchicalId matches one of its open
                    // ancestors. It happens after the node is recorded in both maps, but the
                    // exception aborts the whole build.
                    if (lastHierarchicalNodeIds.Contains(addedNode.HierarchicalId))
                    {
                        throw new NorrorelException(NorrorelExceptionCode.DomainException, "Formula loop detected.");
                    }

                    // Sub-children take the added node as parent, so they are popped before the
                    // remaining siblings of that node.
                    var subChildren = getIncludedMaterials(child, mainFormula, formulasByTypedId);

                    if (subChildren.Count > 0)
                    {
                        stack.EnsureCapacity(stack.Count + subChildren.Count);
                        for (var i = subChildren.Count - 1; i >= 0; i--)
                        {
                            stack.Push((subChildren[i], addedNode.NodeId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The only test is the domain type name, so a typed id of any other type is expected to be
        /// found in the recipe lookup.
        /// </summary>
        private static bool HasIncludedMaterials(NorrorelTypedId typedId)
        {
            return typedId.DomainTypeName != BestmixDomainType.Ingredient.Name;
        }

        private static List<NorrorelTypedId> GetIncludedMaterialsFromComposition(NorrorelTypedId formulaTypedId,
            Formula mainFormula, IDictionary<NorrorelTypedId, RecipeBase> formulasByTypedId)
        {
            // The cast throws InvalidCastException if the stored RecipeBase is not a Formula.
            return ((Formula)GetIncludedFormula(formulasByTypedId, formulaTypedId, mainFormula.Code)).Composition.Select(x => x.MaterialTypedId).ToList();
        }

        private static List<NorrorelTypedId> GetIncludedMaterialsFromConstraints(NorrorelTypedId formulaTypedId,
            Formula mainFormula, IDictionary<NorrorelTypedId, RecipeBase> formulasByTypedId)
        {
            return ((Formula)GetIncludedFormula(formulasByTypedId, formulaTypedId, mainFormula.Code)).MaterialConstraints
                .Select(x => x.MaterialTypedId).ToList();
        }

        /// <summary>
        /// The body is identical to GetIncludedMaterialsFromConstraints and returns constraint
        /// materials.
        /// </summary>
        private static List<NorrorelTypedId> GetIncludedMaterialsForProcision(NorrorelTypedId formulaTypedId,
            Formula mainFormula, IDictionary<NorrorelTypedId, RecipeBase> formulasByTypedId)
        {
            return ((Formula)GetIncludedFormula(formulasByTypedId, formulaTypedId, mainFormula.Code)).MaterialConstraints
                .Select(x => x.MaterialTypedId).ToList();
        }

        /// <summary>
        /// The error names the main formula's code because a missing entry usually means the main
        /// formula's included sub-formulas were not loaded.
        /// </summary>
        private static RecipeBase GetIncludedFormula(IDictionary<NorrorelTypedId, RecipeBase> formulasByTypedId,
            NorrorelTypedId formulaTypedId, string mainFormulaCode)
        {
            if (!formulasByTypedId.TryGetValue(formulaTypedId, out var originalSubFormula))
            {
                throw new NorrorelException(NorrorelExceptionCode.DomainException,
                    $"Formula with id {formulaTypedId.Id} not found in {nameof(Formula.IncludedSubFormulas)} collection, " +
                    $"have you initialized main formula {mainFormulaCode}?");
            }

            return originalSubFormula;
        }


        /// <summary>
        /// Maps a node back to its recipe. Node 0 maps to the main formula's typed id, which is
        /// found only if the dictionary contains it. The indexer throws KeyNotFoundException for
        /// any typed id that is not present, for example an ingredient node.
        /// </summary>
        public static RecipeBase GetFormulaForNodeId(int nodeId, MaterialTree tree,
            IDictionary<NorrorelTypedId, RecipeBase> formulasByTypedId)
        {
            var typedId = tree.GetTypedIdForNodeId(nodeId);
            var subFormula = formulasByTypedId[typedId];

            return subFormula;
        }
    }
}
