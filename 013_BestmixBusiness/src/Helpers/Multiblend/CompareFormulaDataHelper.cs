using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend;

/// <summary>
/// Builds a diff tree for two formulas by cloning the source material tree and appending the nodes
/// found only in the target tree. Each diff node id maps to its source and target node ids, and
/// int.MinValue marks a side with no counterpart.
/// </summary>
public class CompareFormulaDataHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public CompareFormulaDataHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Returns a material tree (diff tree) that represents the difference between sourceMainFormula and targetMainFormula
    /// Since making a diff on the nodes in each tree that has an parent node does not make sense we make a copy of sourceTree and add the unique target nodes
    /// to it (targetOnlyNodes)
    /// </summary>
    /// <param name="sourceMainFormula"></param>
    /// <param name="targetMainFormula"></param>
    /// <returns></returns>
    public MaterialTree CreateDiffMaterialTree(FormulaData sourceMainFormula, FormulaData? targetMainFormula, RecipeMultiblendDimensionData dimensionData,
        out Dictionary<int, SourceAndTargetNodeIds> nodeIdsByDiffNodeId)
    {
        if (sourceMainFormula == null)
        {
            throw new ArgumentNullException("CreateDiffMaterialTree requires sourceMainFormula");
        }
        
        // if targetFormula is null we return the whole sourceMaterialTree since that is the full difference (all the material in it does not exist in target)
        if (targetMainFormula == null)
        {
            return ProcessSourceMaterialTree(sourceMainFormula, dimensionData, out nodeIdsByDiffNodeId);
        }

        return ProcessBothMaterialTrees(sourceMainFormula, targetMainFormula, dimensionData, out nodeIdsByDiffNodeId);
    }

    private MaterialTree ProcessSourceMaterialTree(FormulaData sourceMainFormula, RecipeMultiblendDimensionData dimensionData,
        out Dictionary<int, SourceAndTargetNodeIds> nodeIdsByDiffNodeId)
    {
        var sourceMaterialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(sourceMainFormula.Model.TypedId);
        // With no target formula every node is source-only, so each node maps to itself on the
        // source side and int.MinValue on the target side. The returned tree is the stored source
        // tree itself, not a clone.
        nodeIdsByDiffNodeId = sourceMaterialTree.TreeNodes.Select(node => new SourceAndTargetNodeIds(node.NodeId, int.MinValue)).ToDictionary(x => x.SourceNodeId);
        return sourceMaterialTree;
    }

    private MaterialTree ProcessBothMaterialTrees(FormulaData sourceMainFormula, FormulaData targetMainFormula, RecipeMultiblendDimensionData dimensionData, 
        out Dictionary<int, SourceAndTargetNodeIds> nodeIdsByDiffNodeId)
    {
        // The roots (node 0) of both trees always correspond, so the mapping is seeded with 0 →
        // (0, 0) before any child is matched.
        nodeIdsByDiffNodeId = new Dictionary<int, SourceAndTargetNodeIds> { { 0, new SourceAndTargetNodeIds(0, 0) } };
        var sourceMaterialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(sourceMainFormula.Model.TypedId);
        var targetMaterialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(targetMainFormula.Model.TypedId);

        // Clone sourceTree as diffTree so we return a new object since we want to mutate it with both changes in both 
        // source tree and target tree
        var diffTree = sourceMaterialTree.Clone();

        // Keep track of previous parentNodeId and parentNodeId of target node
        // to make it possible to get the corresponding parent node in source tree
        var sourceParentNodeIds = new List<int> { 0 };
        // sourceParentNodeIds acts as the ancestor path of the current source node, with the root
        // first. targetParentNodeIds holds the matched target ancestors and is shorter whenever an
        // ancestor had no match in the target tree.
        var prevParentNodeId = 0;
        
        var targetParentNodeIds = new List<int> { 0 };
        var prevParentMaterialNodeId = 0;
        
        NorrorelTypedId prevMaterialTypedId = NorrorelTypedId.None;

        // Ordering is paused while target-only nodes are appended, so node ids and positions stay
        // where the appends put them. It is turned back on and the whole tree is reordered once at
        // the end.
        diffTree.DisableOrderingOnUpdates();
        // Goes through material nodes in source material tree and if a material in target material tree
        // does not exist in source material tree make a note of it in corresponding targetOnlyNodeIds list and
        // then return mapped nodeIds in order to then join kpis etc and calculate the difference between the forulas & nodes
        foreach (var node in sourceMaterialTree.TreeNodesWithoutRoot.ToList())
        {
            var typedId = sourceMaterialTree.GetTypedIdForNodeId(node.NodeId, false);
            var newParentNode = false;

            // parent node has changed so set this on target parent node
            if (node.ParentNodeId != prevParentNodeId)
            {
                // The walk is depth first, so a parent already on the path means the walk climbed
                // back up. An unknown parent can only be the node visited just before, which means
                // the walk went one level down.
                var indexInParentNodes = sourceParentNodeIds.IndexOf(node.ParentNodeId);

                // parent has changed to an existing etc on the source side
                //first check if parentnode has already been added
                if (indexInParentNodes != -1)
                {
                    // remove all indexes after the one we found
                    var countToRemove = sourceParentNodeIds.Count - (indexInParentNodes + 1);
                    sourceParentNodeIds.RemoveRange(indexInParentNodes + 1, countToRemove);
                    if (targetParentNodeIds.Count > indexInParentNodes)
                    {
                        var countToRemove2 = targetParentNodeIds.Count - indexInParentNodes - 1;
                        // The target path is cut to at most the same depth as the source path. It
                        // may already be shorter because unmatched ancestors were never added to
                        // it.
                        targetParentNodeIds.RemoveRange(indexInParentNodes + 1, countToRemove < countToRemove2 ? countToRemove : countToRemove2);                      
                    }
                }
                else
                {
                    sourceParentNodeIds.Add(node.ParentNodeId);
                    newParentNode = true;
                }

                // if parent nodeId is now 0 set targetParentNodeId to 0
                if (node.ParentNodeId == 0)
                {
                    prevParentMaterialNodeId = 0;
                }
                // Look for corresponding parent node nodeId in target tree
                // and add that nodeId to targetParentNodeIds collection if parent has changed to a new parent or to the previous parent if previous parent
                else
                if (newParentNode && prevMaterialTypedId != NorrorelTypedId.None && prevParentMaterialNodeId != int.MinValue)
                {
                    // if formula type, try and find a formula that has a parameter MasterId with the formula type id
                    var nodeId = TryGetMaterialWithSameTypedId(prevMaterialTypedId, prevParentMaterialNodeId, targetMaterialTree, dimensionData.Formulas);
                    if (nodeId == int.MinValue && prevMaterialTypedId.IsRecipeBase())
                    {
                        // try to match node using the MasterId property
                        nodeId = TryGetFormulaWithSameMaster(prevMaterialTypedId, prevParentMaterialNodeId, targetMaterialTree, dimensionData.Formulas);
                    }

                    // If no counterpart is found this becomes int.MinValue. Every lookup below it
                    // then fails, so the whole subtree counts as source-only.
                    prevParentMaterialNodeId = nodeId;

                    if (prevParentMaterialNodeId != int.MinValue)
                    {
                        targetParentNodeIds.Add(prevParentMaterialNodeId);
                    }
                }
                else
                if (!newParentNode)
                {
                    // fetch the previous as the new one since parentNodeId has changed to a parent already encountered
                    prevParentMaterialNodeId = SetPreviousParent(targetParentNodeIds, sourceParentNodeIds);
                }

                prevParentNodeId = node.ParentNodeId;
            }
            
            var typedIdInTargetTree = int.MinValue;
            // Only recipe nodes can have children, so only they are searched for target-only
            // materials to append beneath them.
            if (typedId.IsRecipeBase())
            {
                if (prevParentMaterialNodeId != int.MinValue)
                {
                    typedIdInTargetTree = TryGetMaterialWithSameTypedId(typedId, prevParentMaterialNodeId, targetMaterialTree, dimensionData.Formulas);
                    if (typedIdInTargetTree == int.MinValue && typedId.IsRecipeBase())
                    {
                        typedIdInTargetTree = TryGetFormulaWithSameMaster(typedId, prevParentMaterialNodeId, targetMaterialTree, dimensionData.Formulas);
                    }
                }
                
                if (typedIdInTargetTree != int.MinValue)
                {
                    // when we've found a nodeId for the corresponding formula in targetTree we look for
                    // material that exist in the target tree but not in the source tree and add
                    // those nodes to the diffTree and create a new targetOnlyNodeIds list with those nodeIds 
                    AddTargetOnlyMaterialsToTreeNode(node.NodeId, diffTree, typedIdInTargetTree, targetMaterialTree, dimensionData.Formulas, nodeIdsByDiffNodeId);
                }
            }
            else
            {
                typedIdInTargetTree = TryGetMaterialWithSameTypedId(typedId, prevParentMaterialNodeId, targetMaterialTree, dimensionData.Formulas);
            }

            // add nodeId-mapping so we can access target data in target tree
            nodeIdsByDiffNodeId[node.NodeId] = new(node.NodeId, typedIdInTargetTree);
            prevMaterialTypedId = typedId;
        }
        
        // get targetOnlyNodeIds from root node if there were any, since these
        // are being ignored as they are not included in treeNodesWithoutRoot collection
        AddTargetOnlyMaterialsToTreeNode(0, diffTree, 0, targetMaterialTree, dimensionData.Formulas, nodeIdsByDiffNodeId);

        diffTree.EnableOrderingOnUpdates();
        diffTree.OrderTree();
        return diffTree;
    }
    
    /// <summary>
    /// Method to set parent(parentMasterNodeId) on target material tree if parent nodeId has changed in source material tree
    /// but not a new parent to new branch since the tree structure is not always the same (node with typedId that has parent materials 
    /// in source tree does not in target tree and vice versa)
    /// 
    /// Return a 0 or a previous parent nodeId or int.minvalue if no correspondingId has been set as target parent if:
    /// - parent is back to root or..
    /// when there isn't a new parent on source side of this material but a new parent on the target side.., e.g.:
    /// we add recipe to existing recipe:
    ///         recipe1                         recipe2
    ///   resource - fine part
    /// to
    ///         recipe1                         recipe1                         recipe2
    ///   resource - fine part         resource - fine part
    /// (so recipe1 exists 2 times in this tree)
    /// 
    /// So we search for any parent that has the same formulaId if the parent is a recipe OR we 
    /// search for any material with the same materialId if parent is a material but not a formula
    /// </summary>
    /// <param name="targetParentNodeIds"></param>
    /// <param name="sourceParentNodeIds"></param>
    public static int SetPreviousParent(List<int> targetParentNodeIds, List<int> sourceParentNodeIds)
    {
        // Both paths have the same length only when every source ancestor had a target
        // counterpart, so the last target entry corresponds to the current source parent. Any gap
        // means the depths no longer line up and int.MinValue is returned. For example, source
        // path [0, 5, 9] with target path [0, 12] gives int.MinValue.
        int correspondingNodeId;
        if (targetParentNodeIds.Count == sourceParentNodeIds.Count)
        {
            // set nodeId from previous iteration if new parent material in source isn't also a new parent in target
            correspondingNodeId = targetParentNodeIds[^1];
        }
        else
        {
            correspondingNodeId = int.MinValue;
        }

        return correspondingNodeId;
    }
    
    /// <summary>
    /// Addition of node(s) to the stored diff tree - additions in the stored target material tree
    /// Goes through stored material nodes in source material tree and if a material in target material tree
    /// does not exist in source material tree, make a note of it in corresponding targetOnlyNodeIds list and
    /// then return mapped nodeIds in order to then join kpis etc and calculate the difference between the forulas & nodes
    /// </summary>
    /// <param name="sourceParentNodeId"></param>
    /// <param name="diffTree"></param>
    /// <param name="targetParentNodeId"></param>
    /// <param name="targetTree"></param>
    /// <param name="formulasByTypedId"></param>
    /// <param name="nodeIdsByDiffNodeId"></param>
    /// <returns></returns>
    private static void AddTargetOnlyMaterialsToTreeNode(int sourceParentNodeId, MaterialTree diffTree, int targetParentNodeId, 
        MaterialTree targetTree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, Dictionary<int, SourceAndTargetNodeIds> nodeIdsByDiffNodeId)
    {
        // Start from all target children. Every one matched by a diff-tree child is removed, which
        // leaves exactly the target-only children.
        var childNodeIdsInTarget = targetTree.GetChildNodeIdsForParent(targetParentNodeId).ToHashSet();
        
        foreach (var matchingNodeId in diffTree.GetChildNodeIdsForParent(sourceParentNodeId).Select(nodeId => diffTree.GetTypedIdForNodeId(nodeId, false)))
        {
            // Matching uses the typed id first and then, for recipes, the product master. This is
            // the same order used when walking the source tree.
            var correspondingId = TryGetMaterialWithSameTypedId(matchingNodeId, targetParentNodeId, targetTree, formulasByTypedId);
            if (correspondingId == int.MinValue && matchingNodeId.IsRecipeBase())
            {
                correspondingId = TryGetFormulaWithSameMaster(matchingNodeId, targetParentNodeId, targetTree, formulasByTypedId);
            }

            if (correspondingId != int.MinValue)
            {
                childNodeIdsInTarget.Remove(correspondingId);
            }
        }

        // add remaining nodeIds (i.e. those that also exist in source we've already removed)
        // Orphan nodes i.e. nodes where the parent does not exist has already been removed from collection
        foreach (var targetOnlyNodeId in childNodeIdsInTarget)
        {
            var targetMaterialTypedId = targetTree.GetTypedIdForNodeId(targetOnlyNodeId, false);
            // Ingredients are appended as single nodes with no source side. A filled node on one
            // side then shows up as differing instead of appearing in both data sets.
            if (targetMaterialTypedId.IsIngredient())
            {
                // NOTE - the TargetOnlyNodeIds was made into a concept to make it possible to account for the node-changes that
                // would mean a change in kpi-result i.e. when the node is filled in with formula
                // if we differ ingredients here an unfilled node in source will be in both Source & Target dataSets which would mean
                // that the node would not appear as a "wrongly differing node" as it would exist in both datasets.
                // Cannot account for filling of ingredients since this will change the sorting when filling - but it wont
                // show as a changed node if we do not note the node as TargetOnly and then check for nodeId for this node later
                var nodeId = diffTree.AppendIngredientToParent(sourceParentNodeId, targetMaterialTypedId);
                // int.MinValue as the source id marks this diff node as target-only.
                nodeIdsByDiffNodeId[nodeId] = new (int.MinValue, targetOnlyNodeId);
            }
            else
            {
                // Non-ingredients bring their whole target subtree along as one branch.
                var branch = targetTree.CreateBranchForNodeId(targetOnlyNodeId);
                var diffNodeId = diffTree.AppendBranchToParent(sourceParentNodeId, branch);
                
                // get index of target node in targetTree
                var indexInTargetOfFirstAddedNode = targetTree.TreeNodes
                    .Select((n, i) => (n, i))
                    .First(t => t.n.NodeId == targetOnlyNodeId).i;
                // The appended branch takes consecutive diff ids starting at diffNodeId. They are
                // paired with consecutive entries of targetTree.TreeNodes starting at the branch
                // root's position. For example, diffNodeId 40 and a branch of 3 nodes with its
                // root at index 7 map diff ids 40, 41 and 42 to the target nodes at indexes 7, 8
                // and 9.
                for (int i = 0; i < branch.TreeNodes.Count; i++)
                {
                    // last added node
                    var addedNode = targetTree.TreeNodes[indexInTargetOfFirstAddedNode + i];
                    nodeIdsByDiffNodeId[diffNodeId + i] = new(int.MinValue, addedNode.NodeId);
                }
            }
        }
    }

    /// <summary>
    /// Fetch the correct nodeId of material in target tree, that corresponds to the nodeId in source tree
    /// on a higher level of the source tree that has already been iterated, using the childNodeIds collection to iterate
    ///  through the correct parent nodes in the target tree to find material with matching materialTypedId in target tree
    /// 
    /// Try 1. Try to find matching material for exactly matching formulaId or exactly matching materialId
    /// </summary>
    /// <param name="materialTypedId"></param>
    /// <param name="targetParentNodeId"></param>
    /// <param name="targetTree"></param>
    /// <param name="formulasById"></param>
    /// <returns>int.MinValue if no corresponding node is found, if a node has been found the nodeId</returns>
    private static int TryGetMaterialWithSameTypedId(NorrorelTypedId materialTypedId, int targetParentNodeId, MaterialTree targetTree, 
        IDictionary<NorrorelTypedId, FormulaData> formulasById)
    {
        var correspondingNodeId = int.MinValue;
        
        // targetParentNodeId == int.MinValue when no target parentNodeId has been found either in the previous iteration
        // or from a "parent isMain search" (that searches for correspondingNodeId with the -1 orderNumber instead of matching sourceTree order nr)
        if (targetParentNodeId != int.MinValue)
        {
            // only compare with material that has the correct parentNodeId (everything else is apples and oranges)
            // looping through all nodes since orderNr matching will not work in different node compositions
            var searchResult = targetTree.GetChildNodeIdsForParent(targetParentNodeId)
                .Select(nodeId => (NodeId: nodeId, TypedId: targetTree.GetTypedIdForNodeId(nodeId, false)))
                .FirstOrDefault(t => t.TypedId == materialTypedId);
            
            // A default tuple has a null TypedId, which signals that no child matched.
            if (searchResult.TypedId != null)
            {
                correspondingNodeId = searchResult.NodeId;
            }
        }

        return correspondingNodeId;
    }

    private static List<int> TryGetNodeIdsWithSameTypedId(NorrorelTypedId materialTypedId, MaterialTree targetTree, IDictionary<NorrorelTypedId, FormulaData> formulasById)
    {
        var correspondingNodeIds = new List<int>();
        
        // This searches every non-root node regardless of parent, so a material used in several
        // branches returns all of its node ids.
        var mappedMaterials = targetTree.TreeNodesWithoutRoot
            .Select(treeNode => (treeNode.NodeId, targetTree.GetTypedIdForNodeId(treeNode.NodeId, false)))
            .Where(t => t.Item2 == materialTypedId);
        
        if (mappedMaterials.Any())
        {
            correspondingNodeIds.AddRange(mappedMaterials.Select(mappedMaterial => mappedMaterial.NodeId));
        }

        return correspondingNodeIds;
    }
    
    private static int TryGetFormulaWithSameMaster(NorrorelTypedId formulaTypedId, int targetParentNodeId, MaterialTree targetTree,
        IDictionary<NorrorelTypedId, FormulaData> formulasById)
    {
        var correspondingNodeId = int.MinValue;

        // A ProductMasterId of -1 is never matched. A formula missing from formulasById is never
        // matched either.
        if (targetParentNodeId != int.MinValue && formulasById.TryGetValue(formulaTypedId, out var sourceFormula)  && sourceFormula.ProductMasterId != -1)
        {
            var mappedFormula = targetTree.GetChildNodeIdsForParent(targetParentNodeId)
                .Select(nodeId => (NodeId: nodeId, TypedId: targetTree.GetTypedIdForNodeId(nodeId, false)))
                .Where(t => t.TypedId.IsRecipeBase())
                .Select(t => (t.NodeId, Formula: formulasById.GetValueForKey(t.TypedId)))
                .FirstOrDefault(t =>
                    t.Formula.ProductMasterId == sourceFormula.ProductMasterId);
            // A default tuple has a null Formula, which signals that no recipe with the same
            // product master exists under this parent.
            if (mappedFormula.Formula != null)
            {
                correspondingNodeId = mappedFormula.NodeId;
            }
        }

        return correspondingNodeId;
    }
    
    private static List<int> TryGetNodeIdsWithSameMaster(NorrorelTypedId formulaTypedId, MaterialTree targetTree, IDictionary<NorrorelTypedId, FormulaData> formulasById)
    {
        var correspondingNodeIds = new List<int>();

        // This is the tree-wide form of the product-master match and returns every recipe node
        // sharing the master, at any depth.
        if (formulasById.TryGetValue(formulaTypedId, out var sourceFormula)  && sourceFormula.ProductMasterId != -1)
        {
            var mappedFormulas = targetTree.TreeNodesWithoutRoot
                .Select(treeNode => (treeNode.NodeId, TypedId: targetTree.GetTypedIdForNodeId(treeNode.NodeId, false)))
                .Where(t => t.TypedId.IsRecipeBase())
                .Select(t => (t.NodeId, Formula: formulasById.GetValueForKey(t.TypedId)))
                .Where(t =>
                    t.Formula.ProductMasterId == sourceFormula.ProductMasterId);

            if (mappedFormulas.Any())
            {
                correspondingNodeIds.AddRange(mappedFormulas.Select(mappedMaterial => mappedMaterial.NodeId));
            }
        }

        return correspondingNodeIds;
    }

    /// <summary>
    /// Returns node id for corresponding material, formula in target tree, if such material (material or formula) exists
    /// </summary>
    /// <param name="targetParentNodeId"></param>
    /// <param name="materialTypedId"></param>
    /// <param name="targetTree"></param>
    /// <param name="formulasByTypedId"></param>
    /// <param name="correspondingNodeId"></param>
    /// <returns></returns>
    public static bool TryGetNodeIdOfCorrespondingMaterial(NorrorelTypedId materialTypedId, int targetParentNodeId, MaterialTree targetTree,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, out int correspondingNodeId)
    {
        // An exact typed-id match wins. The product-master match is tried only for recipes and
        // only when no exact match exists.
        correspondingNodeId = TryGetMaterialWithSameTypedId(materialTypedId, targetParentNodeId, targetTree, formulasByTypedId);
        
        if (correspondingNodeId == int.MinValue && materialTypedId.IsRecipeBase())
        {
            // try to match node using the MasterId property
            correspondingNodeId = TryGetFormulaWithSameMaster(materialTypedId, targetParentNodeId, targetTree, formulasByTypedId);
        }

        return correspondingNodeId != int.MinValue;
    }
    
    /// <summary>
    /// Returns typed id for corresponding material, formula in target tree, if such material (material or formula) exists
    /// </summary>
    /// <param name="targetParentNodeId"></param>
    /// <param name="materialTypedId"></param>
    /// <param name="targetTree"></param>
    /// <param name="formulasByTypedId"></param>
    /// <param name="correspondingTypedId"></param>
    /// <returns></returns>
    public static bool TryGetTypedIdOfCorrespondingMaterial(NorrorelTypedId materialTypedId, int targetParentNodeId, MaterialTree targetTree,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, out NorrorelTypedId correspondingTypedId)
    {
        // The typed id is null when no corresponding node exists, so the return value and a
        // non-null out value always agree.
        correspondingTypedId = TryGetNodeIdOfCorrespondingMaterial(materialTypedId, targetParentNodeId, targetTree, formulasByTypedId, out var correspondingNodeId)
            ? targetTree.GetTypedIdForNodeId(correspondingNodeId, false)
            : null;
        
        return correspondingTypedId != null;
    }
    
    /// <summary>
    /// Returns node id for corresponding material, formula in target tree, if such material (material or formula) exists
    /// </summary>
    /// <param name="materialTypedId"></param>
    /// <param name="targetTree"></param>
    /// <param name="formulasByTypedId"></param>
    /// <param name="correspondingNodeIds"></param>
    /// <returns></returns>
    public static bool TryGetNodeIdsOfCorrespondingMaterial(NorrorelTypedId materialTypedId, MaterialTree targetTree,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, out List<int> correspondingNodeIds)
    {
        // All nodes with the same typed id anywhere in the tree come first. Master matches are
        // used only if there are none.
        correspondingNodeIds = TryGetNodeIdsWithSameTypedId(materialTypedId, targetTree, formulasByTypedId);

        if (!correspondingNodeIds.Any() && materialTypedId.IsRecipeBase())
        {
            // try to match node using the MasterId property
            correspondingNodeIds = TryGetNodeIdsWithSameMaster(materialTypedId, targetTree, formulasByTypedId);
        }
        
        return correspondingNodeIds.Any();
    }
}
