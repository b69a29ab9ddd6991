/*
 * Keeps a rooted tree as a flat node list plus three lookup maps: nodes by node id, each parent's
 * children ordered by sibling position, and node ids by hierarchical id. Nodes that share a
 * hierarchical id are copies of one item placed under several parents. Adding a child under any
 * copy adds a matching child under every copy, unless the single-node methods switch that off for
 * one call. Each add creates nodes with fresh node ids, updates the maps and, unless ordering is
 * disabled, re-sorts the flat list through NorrorelTreeHelper.OrderHierarchy. Branch queries scan
 * that list forward from a node, using its ancestor ids to find where its branch ends.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Core
{
    public class NorrorelTree : ICloneable<NorrorelTree>, ICloneable
    {
        /// <summary>
        /// Next node id to hand out. It is incremented for every created node, including each copy
        /// made under a shared parent.
        /// </summary>
        private int _nextNodeId;
        /// <summary>
        /// Next hierarchical id. It is consumed once per logical add, so all copies created by one
        /// call share it.
        /// </summary>
        private int _nextHierarchicalId;
        /// <summary>
        /// When true, adds skip the OrderTree re-sort, and new nodes stay at the end of TreeNodes.
        /// </summary>
        private bool _suppressOrdering;
        /// <summary>
        /// When true, adding under a parent also adds under every node sharing that parent's
        /// hierarchical id. The single-node methods set it false for one call.
        /// </summary>
        private bool _updateSameReferences;

        /// <summary>
        /// Starts with only the root, registered in the node map and as the sole node for
        /// hierarchical id 0. Ids for new nodes start at 1.
        /// </summary>
        public NorrorelTree()
        {
            var rootTreeNode = new NorrorelTreeNode(nodeId: NorrorelTreeNode.RootNodeId, hierarchicalId: NorrorelTreeNode.RootHierarchicalId, parentNodeId: NorrorelTreeNode.RootParentNodeId, siblingPosition: 0);

            TreeNodes = new List<NorrorelTreeNode> { rootTreeNode };
            TreeNodeByNodeId = new Dictionary<int, NorrorelTreeNode> { { NorrorelTreeNode.RootNodeId, rootTreeNode } };
            OrderedChildrenByNodeId = new Dictionary<int, List<NorrorelTreeNode>>();
            TreeNodeIdsByHierarchicalId = new Dictionary<int, List<int>> { { NorrorelTreeNode.RootHierarchicalId, new List<int> { NorrorelTreeNode.RootNodeId } } };

            _suppressOrdering = false;
            _updateSameReferences = true;
            _nextNodeId = 1;
            _nextHierarchicalId = 1;
        }

        /// <summary>
        /// Rebuilds the lookup maps from the deserialized nodes and requires exactly one root. The
        /// next node id is the node count, which continues the sequence when ids run from 0 to
        /// Count-1. The next hierarchical id is one above the largest present.
        /// </summary>
        [JsonConstructor]
        public NorrorelTree(List<NorrorelTreeNode> treeNodes)
        {
            TreeNodes = treeNodes ?? throw new ArgumentNullException(nameof(treeNodes));
            TreeNodeByNodeId = new Dictionary<int, NorrorelTreeNode>();
            OrderedChildrenByNodeId = new Dictionary<int, List<NorrorelTreeNode>>();
            TreeNodeIdsByHierarchicalId = new Dictionary<int, List<int>>();

            Ensure.That(TreeNodes.Count(NorrorelTreeNode.IsRoot) == 1, "Once created, every tree should have one, and only one, root.");

            SafeSyncDictionaries(TreeNodes);

            _suppressOrdering = false;
            _updateSameReferences = true;
            _nextNodeId = treeNodes.Count;
            _nextHierarchicalId = treeNodes.Max(x => x.HierarchicalId) + 1;
        }

        public List<NorrorelTreeNode> TreeNodes { get; private set; }

        public Dictionary<int, NorrorelTreeNode> TreeNodeByNodeId { get; private set; }

        public Dictionary<int, List<int>> TreeNodeIdsByHierarchicalId { get; private set; }

        public Dictionary<int, List<NorrorelTreeNode>> OrderedChildrenByNodeId { get; private set; }

        /// <summary>
        /// Skips index 0, where the parameterless constructor places the root.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<NorrorelTreeNode> TreeNodesWithoutRoot => TreeNodes.Skip(1);

        [JsonIgnore]
        public IEnumerable<NorrorelTreeNode> TreeNodesReversed => YieldReversed(lastIndex: 0);

        [JsonIgnore]
        public IEnumerable<NorrorelTreeNode> TreeNodesWithoutRootReversed => YieldReversed(lastIndex: 1);

        /// <summary>
        /// Lazy and index-based, so it reads TreeNodes as they are at enumeration time. A lastIndex
        /// of 1 leaves out index 0.
        /// </summary>
        private IEnumerable<NorrorelTreeNode> YieldReversed(int lastIndex)
        {
            for (int nodeIndex = TreeNodes.Count - 1; nodeIndex >= lastIndex; nodeIndex--)
            {
                yield return TreeNodes[nodeIndex];
            }
        }

        /// <summary>
        /// Takes a fresh hierarchical id and returns every node created: one per node that shares
        /// the parent's hierarchical id.
        /// </summary>
        public List<NorrorelTreeNode> AddNode(int parentNodeId, int siblingPosition)
        {
            if (!TreeNodeByNodeId.ContainsKey(parentNodeId))
            {
                throw new InvalidOperationException($"The parent {nameof(NorrorelTreeNode)} with id {parentNodeId} could not be found.");
            }

            return AddNode(_nextHierarchicalId++, parentNodeId, siblingPosition);
        }

        /// <summary>
        /// Reuses the hierarchical id of sameReference, so the new nodes count as further copies of
        /// that item.
        /// </summary>
        public List<NorrorelTreeNode> AddNode(int parentNodeId, int siblingPosition, NorrorelTreeNode sameReference)
        {
            if (!TreeNodeByNodeId.ContainsKey(parentNodeId))
            {
                throw new InvalidOperationException($"The parent {nameof(NorrorelTreeNode)} with id {parentNodeId} could not be found.");
            }

            if (!TreeNodeIdsByHierarchicalId.ContainsKey(sameReference.HierarchicalId))
            {
                throw new InvalidOperationException($"The {nameof(NorrorelTreeNode)} with HierarchicalId {sameReference.HierarchicalId} could not be found.");
            }

            return AddNode(sameReference.HierarchicalId, parentNodeId, siblingPosition);
        }

        /// <summary>
        /// Adds one node at a time. Not safe for same reference adding.
        /// </summary>
        public NorrorelTreeNode AddSingleNode(int parentNodeId, int siblingPosition)
        {
            if (!TreeNodeByNodeId.ContainsKey(parentNodeId))
            {
                throw new InvalidOperationException($"The parent {nameof(NorrorelTreeNode)} with id {parentNodeId} could not be found.");
            }

            _updateSameReferences = false;
            var addedNodes = AddNode(_nextHierarchicalId++, parentNodeId, siblingPosition);
            _updateSameReferences = true;

            return addedNodes.Single();
        }

        /// <summary>
        /// Adds one node at a time. Not safe for future same reference adding.
        /// </summary>
        public NorrorelTreeNode AddSingleNode(int parentNodeId, int siblingPosition, NorrorelTreeNode sameReference)
        {
            if (!TreeNodeByNodeId.ContainsKey(parentNodeId))
            {
                throw new InvalidOperationException($"The parent {nameof(NorrorelTreeNode)} with id {parentNodeId} could not be found.");
            }

            if (!TreeNodeIdsByHierarchicalId.ContainsKey(sameReference.HierarchicalId))
            {
                throw new InvalidOperationException($"The {nameof(NorrorelTreeNode)} with HierarchicalId {sameReference.HierarchicalId} could not be found.");
            }

            _updateSameReferences = false;
            var addedNodes = AddNode(sameReference.HierarchicalId, parentNodeId, siblingPosition);
            _updateSameReferences = true;

            return addedNodes.Single();
        }

        /// <summary>
        /// Example: nodes 2 and 5 share hierarchical id 3, and a child is added under node 2. A
        /// node is then created under 2 and another under 5, both with the same new hierarchical id
        /// and consecutive node ids, and both are returned.
        /// </summary>
        internal List<NorrorelTreeNode> AddNode(int hierarchicalId, int parentNodeId, int siblingPosition)
        {
            // Rejects the root's parent id of -1, so no second root can be made.
            if (parentNodeId == NorrorelTreeNode.RootParentNodeId)
            {
                throw new InvalidOperationException($"An {nameof(NorrorelTree)} can have only one root {nameof(NorrorelTreeNode)}. If you need more siblings consider making those the children of the actual root.");
            }

            var parent = TreeNodeByNodeId.GetValueForKey(parentNodeId);

            // The parent must be listed under its own hierarchical id. That list names every copy
            // of the parent that receives a new child.
            if (!TreeNodeIdsByHierarchicalId.TryGetValue(parent.HierarchicalId, out List<int> nodeIdsForSameParentReference))
            {
                throw new KeyNotFoundException($"Could not resolve entry for parent {nameof(NorrorelTreeNode)} with {nameof(NorrorelTreeNode.HierarchicalId)} {parent.HierarchicalId}.");
            }

            var addedNodes = new List<NorrorelTreeNode>();
            var nodeIdsInThisParentAndForThisHierarchicalId = TreeNodeIdsByHierarchicalId.GetOrAddValueForKey(hierarchicalId, () => new List<int>());

            if (_updateSameReferences)
            {
                foreach (int nodeIdOfSameParent in nodeIdsForSameParentReference)
                {
                    AddNodeToParent(hierarchicalId, nodeIdOfSameParent, siblingPosition, nodeIdsInThisParentAndForThisHierarchicalId, addedNodes);
                }
            }
            else
            {
                AddNodeToParent(hierarchicalId, parentNodeId, siblingPosition, nodeIdsInThisParentAndForThisHierarchicalId, addedNodes);
            }

            if (!_suppressOrdering)
            {
                OrderTree();
            }

            return addedNodes;
        }

        /// <summary>
        /// Creates one node, appends it to TreeNodes and registers it in the node map and the
        /// hierarchical list. It then inserts the node into the parent's ordered children, shifting
        /// the positions of later siblings.
        /// </summary>
        private void AddNodeToParent(int hierarchicalId, int parentId, int siblingPosition, List<int> nodeIdsForSameReference, List<NorrorelTreeNode> addedNodes)
        {
            var newNode = new NorrorelTreeNode(_nextNodeId++, hierarchicalId, parentId, siblingPosition);

            TreeNodes.Add(newNode);
            TreeNodeByNodeId.Add(newNode.NodeId, newNode);

            nodeIdsForSameReference.Add(newNode.NodeId);

            var sibilngs = OrderedChildrenByNodeId.GetOrAddValueForKey(parentId, () => new List<NorrorelTreeNode>());
            AddToSiblings(sibilngs, newNode);
            addedNodes.Add(newNode);
        }

        public void OrderTree()
        {
            // Only the flat list is replaced here; the lookup maps are not rebuilt.
            TreeNodes = NorrorelTreeHelper.OrderHierarchy(TreeNodes);
        }

        /// <summary>
        /// Rebuilds all three maps, appending children in list order without reading or changing
        /// their sibling positions.
        /// </summary>
        private void SyncDictionaries(List<NorrorelTreeNode> treeNodes)
        {
            TreeNodeByNodeId.Clear();
            OrderedChildrenByNodeId.Clear();
            TreeNodeIdsByHierarchicalId.Clear();

            foreach (var treeNode in treeNodes)
            {
                TreeNodeByNodeId.Add(treeNode.NodeId, treeNode);

                var nodeIdsInHierarchyId = TreeNodeIdsByHierarchicalId.GetOrAddValueForKey(treeNode.HierarchicalId, () => new List<int>());
                nodeIdsInHierarchyId.Add(treeNode.NodeId);

                if (!NorrorelTreeNode.IsRoot(treeNode))
                {
                    var treeNodesForParent = OrderedChildrenByNodeId.GetOrAddValueForKey(treeNode.ParentNodeId, () => new List<NorrorelTreeNode>());
                    treeNodesForParent.Add(treeNode);
                }
            }
        }

        /// <summary>
        /// Runs two passes. The first fills the node and hierarchical maps, and the second inserts
        /// each non-root node into its parent's children by sibling position. Equal positions get
        /// spread out: children listed as A then B, both at 0, end up as B at 0 and A at 1.
        /// </summary>
        private void SafeSyncDictionaries(List<NorrorelTreeNode> treeNodes)
        {
            TreeNodeByNodeId.Clear();
            OrderedChildrenByNodeId.Clear();
            TreeNodeIdsByHierarchicalId.Clear();

            foreach (var treeNode in treeNodes)
            {
                TreeNodeByNodeId.Add(treeNode.NodeId, treeNode);

                var nodeIdsInHierarchyId = TreeNodeIdsByHierarchicalId.GetOrAddValueForKey(treeNode.HierarchicalId, () => new List<int>());
                nodeIdsInHierarchyId.Add(treeNode.NodeId);
            }

            foreach (var treeNode in treeNodes)
            {
                if (!NorrorelTreeNode.IsRoot(treeNode))
                {
                    var treeNodesForParent = OrderedChildrenByNodeId.GetOrAddValueForKey(treeNode.ParentNodeId, () => new List<NorrorelTreeNode>());
                    AddToSiblings(treeNodesForParent, treeNode);
                }
            }
        }

        /// <summary>
        /// Inserts the node before the first sibling whose position is at least its own, then adds
        /// one to every sibling after it. Example: positions 0, 1, 2 plus a new node at 1 give new
        /// 1 and old 2, 3. Positions 0, 5 plus a new node at 1 give 0, 1, 6.
        /// </summary>
        private static void AddToSiblings(List<NorrorelTreeNode> siblings, NorrorelTreeNode node)
        {
            int siblingIndex = 0;
            for (; siblingIndex < siblings.Count; siblingIndex++)
            {
                if (siblings[siblingIndex].SiblingPosition >= node.SiblingPosition) { break; }
            }

            siblings.Insert(siblingIndex, node);

            for (int i = siblingIndex + 1; i < siblings.Count; i++)
            {
                siblings[i].SiblingPosition++;
            }
        }

        public void DisableOrderingOnUpdates()
        {
            _suppressOrdering = true;
        }

        public void EnableOrderingOnUpdates()
        {
            _suppressOrdering = false;
        }

        /// <summary>
        /// Walks forward until it meets a node whose parent is one of this node's ancestors, that
        /// is, a later sibling of the node or of an ancestor. Example: for the list root, A (parent
        /// 0), B (parent A), C (parent 0), A at index 1 has ancestors {0}; B is passed and C stops
        /// the walk, giving 3. The root has no ancestors, so its result is Count.
        /// </summary>
        public int GetFirstIndexAfterNodeAndItsChildren(int nodeIndex)
        {
            if (nodeIndex >= TreeNodes.Count)
            {
                throw new IndexOutOfRangeException($"{nameof(nodeIndex)} {nodeIndex}");
            }

            int nodeId = TreeNodes[nodeIndex].NodeId;
            var parentNodeIds = GetParentNodeIds(nodeId).ToHashSet();

            int firstIndexAfterNode = nodeIndex + 1;
            bool foundStart = true;

            while (foundStart && firstIndexAfterNode < TreeNodes.Count)
            {
                var currentNode = TreeNodes[firstIndexAfterNode];
                foundStart = !parentNodeIds.Contains(currentNode.ParentNodeId);

                if (foundStart)
                {
                    firstIndexAfterNode++;
                }
            }

            return firstIndexAfterNode;
        }

        /// <summary>
        /// Returns -1 when the branch runs to the end of the list. An unknown id gives index -1,
        /// which the list indexer rejects.
        /// </summary>
        public int GetFirstNodeIdAfterNodeAndItsChildren(int nodeId)
        {
            int nodeIndex = TreeNodes.FindIndex(node => node.NodeId == nodeId);
            int indexAfterBranch = GetFirstIndexAfterNodeAndItsChildren(nodeIndex);

            return indexAfterBranch == TreeNodes.Count ? -1 : TreeNodes[indexAfterBranch].NodeId;
        }

        /// <summary>
        /// When no descendant follows the node, the result is the node's own index.
        /// </summary>
        public int GetLastIndexForBranchStartingAt(int nodeIndex)
        {
            if (nodeIndex >= TreeNodes.Count)
            {
                throw new IndexOutOfRangeException($"{nameof(nodeIndex)} {nodeIndex}");
            }

            return GetFirstIndexAfterNodeAndItsChildren(nodeIndex) - 1;
        }

        /// <summary>
        /// In the list root, A, B, C, A's branch is the range starting at index 1 with length 2,
        /// which gives A and B.
        /// </summary>
        public List<NorrorelTreeNode> GetBranchStartingFrom(int nodeId)
        {
            int nodeIndex = TreeNodes.FindIndex(node => node.NodeId == nodeId);
            int lastIndexOfRange = GetLastIndexForBranchStartingAt(nodeIndex);

            return TreeNodes.GetRange(nodeIndex, lastIndexOfRange - nodeIndex + 1);
        }

        /// <summary>
        /// Yields ancestor ids from the direct parent up to the node whose parent is -1; for B
        /// under A under the root it yields 1, then 0. Because this is an iterator, the missing-id
        /// check runs only when enumeration starts.
        /// </summary>
        public IEnumerable<int> GetParentNodeIds(int nodeId)
        {
            if (!TreeNodeByNodeId.TryGetValue(nodeId, out NorrorelTreeNode node))
            {
                throw new KeyNotFoundException($"{nameof(NorrorelTreeNode.NodeId)} {nodeId}");
            }

            int parentNodeId = node.ParentNodeId;

            while (parentNodeId != NorrorelTreeNode.RootParentNodeId)
            {
                yield return parentNodeId;

                node = TreeNodeByNodeId[parentNodeId];
                parentNodeId = node.ParentNodeId;
            }
        }

        public IEnumerable<int> GetMainLevelNodeIds()
        {
            return GetTreeNodesForParent(NorrorelTreeNode.RootNodeId).Select(node => node.NodeId);
        }

        public IEnumerable<int> GetChildNodeIdsForParent(int parentNodeId)
        {
            return GetTreeNodesForParent(parentNodeId).Select(node => node.NodeId);
        }

        public int GetChildCountForParent(int parentNodeId)
        {
            return GetTreeNodesForParent(parentNodeId).Count;
        }

        /// <summary>
        /// Returns the stored list itself when the parent has children, so callers see later
        /// changes. Otherwise it returns a new empty list.
        /// </summary>
        private List<NorrorelTreeNode> GetTreeNodesForParent(int parentNodeId)
        {
            if (OrderedChildrenByNodeId.TryGetValue(parentNodeId, out List<NorrorelTreeNode> nodes))
            {
                return nodes;
            }

            return new List<NorrorelTreeNode>();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Nodes are copied, and each children list is rebuilt from the copied nodes, so later
        /// sibling shifts stay within one tree. The ordering and same-reference flags come from the
        /// parameterless constructor, not from this tree.
        /// </summary>
        public NorrorelTree Clone()
        {
            var clone = new NorrorelTree
            {
                TreeNodes = new List<NorrorelTreeNode>(TreeNodes.Select(node => new NorrorelTreeNode(node.NodeId, node.HierarchicalId, node.ParentNodeId, node.SiblingPosition))),
                TreeNodeByNodeId = new Dictionary<int, NorrorelTreeNode>(),
                OrderedChildrenByNodeId = new Dictionary<int, List<NorrorelTreeNode>>(),
                TreeNodeIdsByHierarchicalId = TreeNodeIdsByHierarchicalId.ToDictionary(kvp => kvp.Key, kvp => new List<int>(kvp.Value))
            };

            foreach (var node in clone.TreeNodes)
            {
                clone.TreeNodeByNodeId[node.NodeId] = node;
            }

            foreach (var kvp in OrderedChildrenByNodeId)
            {
                int parentId = kvp.Key;
                var children = kvp.Value;
                clone.OrderedChildrenByNodeId[parentId] = children.Select(c => clone.TreeNodeByNodeId[c.NodeId]).ToList();
            }

            clone._nextNodeId = _nextNodeId;
            clone._nextHierarchicalId = _nextHierarchicalId;

            return clone;
        }
    }
}
