/*
 * Renders a MaterialTree as indented text, one line per node, and maps the nodes of one tree onto
 * another. Every formatter walks TreeNodes in order while keeping a stack of parent ids. A parent
 * id not yet on the stack is pushed as one level deeper, and a parent id already on it pops
 * everything above it, so the stack size is the depth and each level adds three leading dashes.
 * CreateMapping runs the same walk over a target tree, with a parallel stack of matching source
 * node ids looked up by typed id under the source parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers;

public static class MaterialTreeHelper
{
    /// <summary>
    /// Each line is the HierarchicalId and the typed id in brackets, prefixed with three dashes per
    /// stack level, and every node's line ends with a line break; an empty TreeNodes gives an empty
    /// string.
    /// </summary>
    public static string FormatTree(MaterialTree tree)
    {
        var parentNodesStack = new List<int>();
        // Starting at -1 makes the first node's parent count as a change, so that parent is pushed
        // unless its id is itself -1, in which case the first lines get no dashes.
        var currentParentNodeId = -1;
        var sb = new StringBuilder();

        foreach (var node in tree.TreeNodes)
        {
            // Example with parent ids 0, 0, 1, 1, 0: the first 0 is pushed (depth 1, three dashes)
            // and 1 is pushed (depth 2, six dashes). The final 0 is found at index 0, so the one
            // entry after it is removed and the depth is back to 1.
            if (node.ParentNodeId != currentParentNodeId)
            {
                var indexOfNode = parentNodesStack.IndexOf(node.ParentNodeId);
                if (indexOfNode != -1)
                {
                    var nodesToRemove = parentNodesStack.Count - (indexOfNode + 1);
                    parentNodesStack.RemoveRange(indexOfNode + 1, nodesToRemove);
                }
                else
                {
                    parentNodesStack.Add(node.ParentNodeId);
                }

                currentParentNodeId = node.ParentNodeId;
            }

            var typedId = tree.GetTypedIdForNodeId(node.NodeId, false);
            var textToRepeat = $"{node.HierarchicalId} [{typedId}]";
            var length = textToRepeat.Length + (parentNodesStack.Count * 3);
            // Padding to the text length plus three per level adds exactly that many dashes in
            // front, e.g. depth 2 puts "------" before the text.
            var resultBasic = textToRepeat.PadLeft(length, '-');

            sb.AppendLine(resultBasic);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Same walk as the plain overload, with the node's DisplayValue appended after the typed id.
    /// The value is fetched from dataByNodeId for every node, so the dictionary is expected to
    /// cover the whole tree.
    /// </summary>
    public static string FormatTree<T>(MaterialTree tree, Dictionary<int, T> dataByNodeId) where T : IHasDisplayValue
    {
        var parentNodesStack = new List<int>();
        var currentParentNodeId = -1;
        var sb = new StringBuilder();
        foreach (var node in tree.TreeNodes)
        {
            if (node.ParentNodeId != currentParentNodeId)
            {
                var indexOfNode = parentNodesStack.IndexOf(node.ParentNodeId);
                if (indexOfNode != -1)
                {
                    var nodesToRemove = parentNodesStack.Count - (indexOfNode + 1);
                    parentNodesStack.RemoveRange(indexOfNode + 1, nodesToRemove);
                }
                else
                {
                    parentNodesStack.Add(node.ParentNodeId);
                }

                currentParentNodeId = node.ParentNodeId;
            }

            var typedId = tree.GetTypedIdForNodeId(node.NodeId, false);
            var data = dataByNodeId.GetValueForKey(node.NodeId);

            var textToRepeat = $"{node.HierarchicalId} [{typedId}] {data.DisplayValue}";
            var length = textToRepeat.Length + (parentNodesStack.Count * 3);
            var resultBasic = textToRepeat.PadLeft(length, '-');

            sb.AppendLine(resultBasic);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Unlike the IHasDisplayValue overload, T is unconstrained, and the caller supplies how each
    /// node's data becomes a nullable number, which FormatterHelper.Format renders.
    /// </summary>
    public static string FormatTree<T>(MaterialTree tree, Dictionary<int, T> dataByNodeId, Func<T, double?> toVisualValue)
    {
        var parentNodesStack = new List<int>();
        var currentParentNodeId = -1;
        var sb = new StringBuilder();
        foreach (var node in tree.TreeNodes)
        {
            if (node.ParentNodeId != currentParentNodeId)
            {
                var indexOfNode = parentNodesStack.IndexOf(node.ParentNodeId);
                if (indexOfNode != -1)
                {
                    var nodesToRemove = parentNodesStack.Count - (indexOfNode + 1);
                    parentNodesStack.RemoveRange(indexOfNode + 1, nodesToRemove);
                }
                else
                {
                    parentNodesStack.Add(node.ParentNodeId);
                }

                currentParentNodeId = node.ParentNodeId;
            }

            var typedId = tree.GetTypedIdForNodeId(node.NodeId, false);
            T data = dataByNodeId.GetValueForKey(node.NodeId);

            var textToRepeat = $"{node.HierarchicalId} [{typedId}] {FormatterHelper.Format(toVisualValue(data),2)}";
            var length = textToRepeat.Length + (parentNodesStack.Count * 3);
            var resultBasic = textToRepeat.PadLeft(length, '-');

            sb.AppendLine(resultBasic);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Aligns the DisplayValue column in two passes. The first pass only measures the deepest stack
    /// size. The second writes each line with a left-aligned label field that shrinks by three
    /// characters per level of dashes, so dashes plus field have the same width on every line.
    /// </summary>
    public static string PrettyPrintTreeWithAlignment<T>(MaterialTree tree, Dictionary<int, T> dataByNodeId, int materialDescriptionLength = 20) where T : IHasDisplayValue
    {
        //proceed like in preceding function FormatTree in order to calculate maximal level in tree
        var parentNodesStack = new List<int>();
        var currentParentNodeId = -1;
        var maximalLevel = 0;
        foreach (var node in tree.TreeNodes)
        {
            if (node.ParentNodeId != currentParentNodeId)
            {
                var indexOfNode = parentNodesStack.IndexOf(node.ParentNodeId);
                if (indexOfNode != -1)
                {
                    var nodesToRemove = parentNodesStack.Count - (indexOfNode + 1);
                    parentNodesStack.RemoveRange(indexOfNode + 1, nodesToRemove);
                }
                else
                {
                    parentNodesStack.Add(node.ParentNodeId);
                }

                currentParentNodeId = node.ParentNodeId;
            }

            // maximalLevel ends as the greatest depth reached by any node.
            if (parentNodesStack.Count > maximalLevel)
            {
                maximalLevel = parentNodesStack.Count;
            }
        }

        // Multiplies the stack size left after the last node by the maximal depth; this width is
        // computed once and shared by every line of the second pass.
        var lengthLevel1 = parentNodesStack.Count * maximalLevel;
        var lengthLevel1NodeNumber = lengthLevel1;
        //length level 1 is the same for every line

        currentParentNodeId = -1;

        // The stack and current parent are reset so the second pass recomputes depths from
        // scratch, exactly as the first pass did.
        parentNodesStack = new List<int>();

        var sb = new StringBuilder();
        foreach (var node in tree.TreeNodes)
        {
            if (node.ParentNodeId != currentParentNodeId)
            {
                var indexOfNode = parentNodesStack.IndexOf(node.ParentNodeId);
                if (indexOfNode != -1)
                {
                    var nodesToRemove = parentNodesStack.Count - (indexOfNode + 1);
                    parentNodesStack.RemoveRange(indexOfNode + 1, nodesToRemove);
                }
                else
                {
                    parentNodesStack.Add(node.ParentNodeId);
                }

                currentParentNodeId = node.ParentNodeId;
            }

            var typedId = tree.GetTypedIdForNodeId(node.NodeId, false);
            var data = dataByNodeId.GetValueForKey(node.NodeId);

            var minimalLength = (parentNodesStack.Count * 3);
            // Example with lengthLevel1NodeNumber 6 and the default 20: a depth-1 line gets 3
            // dashes and a 23-wide field, and a depth-2 line gets 6 dashes and a 20-wide field, so
            // both reach 26 characters before the space and DisplayValue. A label longer than its
            // field is not cut, so that line's value shifts right.
            var numberLength = lengthLevel1NodeNumber - minimalLength + materialDescriptionLength;
            
            var textToRepeat = $"{node.HierarchicalId} [{typedId}]";
            
            // The negative alignment in {0,-N} pads the label with spaces on its right up to N
            // characters.
            var textFormatted = string.Format("{0,-" + numberLength + "} {1}",textToRepeat, data.DisplayValue); 
            var length = textFormatted.Length + minimalLength;
            var resultBasic = textFormatted.PadLeft(length, '-');

            sb.AppendLine(resultBasic);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Writes the plain FormatTree output to the console.
    /// </summary>
    public static void PrintTree(MaterialTree tree)
    {
        Console.WriteLine (MaterialTreeHelper.FormatTree (tree));
    }

    /// <summary>
    /// Returns, for every non-root target node, the source node reached by following the same typed
    /// ids down from the root, or int.MinValue when no source child matches at some level. The root
    /// gets no entry, and node 0 is taken as the root of both trees.
    /// </summary>
    public static Dictionary<int, int> CreateMapping(MaterialTree sourceTree, MaterialTree targetTree)
    {
        var mapping = new Dictionary<int, int>();

        // parentNodesStack holds target parent ids, and firstLevelParents holds at the same index
        // the source node matched to each; both start at root 0.
        var parentNodesStack = new List<int>{0};
        var lastParentNodeIdWhoHasBeenSeenInHierarchyPreviouslyThanCurrentOne = 0;

        // Stack where we keep track of all the different sub-roots that have directly mapped to the source
        var firstLevelParents = new List<int> {0};
        // Holds the source node id of the current target parent, i.e. the last entry of
        // firstLevelParents; int.MinValue here marks a branch with no source match.
        var stackLastAbsoluteSize = 0;
        
        // currentTypedId tracks the previously visited node's typed id, because the code treats a
        // newly seen parent as the node visited just before.
        var currentTypedId = targetTree.GetTypedIdForNodeId(0, false);
        foreach (var targetNode in targetTree.TreeNodesWithoutRoot)
        {
            var targetTypedId = targetTree.GetTypedIdForNodeId(targetNode.NodeId, false);
            if (targetNode.ParentNodeId != lastParentNodeIdWhoHasBeenSeenInHierarchyPreviouslyThanCurrentOne)
            {
                var indexOfNode = parentNodesStack.IndexOf(targetNode.ParentNodeId);
                if (indexOfNode != -1)
                {
                    var nodesToRemove = parentNodesStack.Count - (indexOfNode + 1);
                    parentNodesStack.RemoveRange(indexOfNode + 1, nodesToRemove);
                    // The source list is trimmed by at most the number of target entries removed
                    // and never past its own end, keeping both stacks at the same depth.
                    if (firstLevelParents.Count > indexOfNode)
                    {
                        // CHange the source nodes if needed accordingly to elements being removed (otherwise we wont map everything correctly)
                        var nodesToRemoveF = firstLevelParents.Count - (indexOfNode + 1);
                        firstLevelParents.RemoveRange(indexOfNode + 1, nodesToRemove < nodesToRemoveF ? nodesToRemove : nodesToRemoveF);
                    }
                }
                else
                {
                    parentNodesStack.Add(targetNode.ParentNodeId);
                    // On descending, the new parent's source match is searched among the children
                    // of the current source parent. Once a branch has no match, int.MinValue is
                    // pushed without any lookup, so every descendant also maps to int.MinValue.
                    var firstLevelTmp = stackLastAbsoluteSize == int.MinValue ? int.MinValue : GetSourceNodeIdForMaterialTypedId(currentTypedId, stackLastAbsoluteSize, sourceTree);
                    firstLevelParents.Add(firstLevelTmp);
                }
                lastParentNodeIdWhoHasBeenSeenInHierarchyPreviouslyThanCurrentOne = targetNode.ParentNodeId;
                stackLastAbsoluteSize = firstLevelParents[^1];
            }
            
            // Translate the target into its corresponding source
            var sourceParentNodeId = stackLastAbsoluteSize == int.MinValue ? int.MinValue : GetSourceNodeIdForMaterialTypedId(targetTypedId, stackLastAbsoluteSize, sourceTree);
            // The stored value is the target node's own source match, found under the current
            // source parent by equal typed id.
            mapping[targetNode.NodeId] = sourceParentNodeId;
            currentTypedId = targetTypedId;
        }

        return mapping;
    }

    /// <summary>
    /// SingleOrDefault yields 0 when no child of the source parent has the typed id, and that is
    /// turned into int.MinValue; more than one matching child makes it throw
    /// InvalidOperationException.
    /// </summary>
    private static int GetSourceNodeIdForMaterialTypedId(NorrorelTypedId materialTypedId, int sourceParentNodeId, MaterialTree sourceTree)
    {
        var sourceNodeId = sourceTree.GetChildNodeIdsForParent(sourceParentNodeId).SingleOrDefault(nodeId => sourceTree.GetTypedIdForNodeId(nodeId, false) == materialTypedId);
        if (sourceNodeId == 0)
        {
            sourceNodeId = int.MinValue;
        }

        return sourceNodeId;
    }
}
