/*
 * Wraps a NorrorelTree and keeps two mirrored maps between node ids and material typed ids, so one
 * material can sit on several nodes while each node resolves to exactly one material. Structural
 * queries pass straight to the wrapped tree. Every node insertion goes through
 * InsertMaterialInParent, which keeps both maps in step with the tree. ReplaceTypedIdForNodeId
 * swaps a node's material and records the node's first material in a third map, which
 * GetTypedIdForNodeId reads when original is set. Branches are copied out with
 * CreateBranchForNodeId and grafted in with AppendBranchToParent, and state round-trips through
 * MaterialTreeDTO.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using System.Text.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Multiblend
{
    /// <summary>
    /// MaterialTree makes it easier to work with the tree created from the constraints
    /// It adds a mapping between MaterialTypedId and the NodeId because the entities with a certain MaterialTypedId can 
    /// appear in multiple places in the tree and then therefore have more than 1 NodeId.
    /// </summary>
    public class MaterialTree : ICloneable<MaterialTree>
    {
        /// <summary>
        /// Node 0 is treated as the root throughout, and the branch walks below rely on the order
        /// of TreeNodes.
        /// </summary>
        private readonly NorrorelTree _tree;
        private readonly bool _builtFromConstraints;
        /// <summary>
        /// Exactly one material per node; it must stay the inverse of _nodeIdsByMaterialTypedId, so
        /// every node listed under a material there maps back to that material here.
        /// </summary>
        private readonly Dictionary<int, NorrorelTypedId> _materialTypedIdByNodeId;
        /// <summary>
        /// Reverse index. ReplaceTypedIdForNodeId deletes a key when its last node moves away
        /// instead of leaving an empty list.
        /// </summary>
        private readonly Dictionary<NorrorelTypedId, List<int>> _nodeIdsByMaterialTypedId;
        /// <summary>
        /// The constructor always starts this map empty. It is then filled on a node's first
        /// replacement, by CreateBranchForNodeId for copied nodes, and by FromDTO.
        /// </summary>
        private readonly Dictionary<int, NorrorelTypedId> _originalMaterialTypedIdByNodeId;

        /// <summary>
        /// The dictionaries are stored by reference, so later changes made through this instance
        /// also show in the caller's dictionaries.
        /// </summary>
        public MaterialTree(NorrorelTree tree, bool builtFromConstraints, Dictionary<int, NorrorelTypedId> materialTypedIdByNodeId, Dictionary<NorrorelTypedId, List<int>> nodeIdsByMaterialTypedId)
        => (_tree, _builtFromConstraints, _materialTypedIdByNodeId, _nodeIdsByMaterialTypedId, _originalMaterialTypedIdByNodeId) = (tree, builtFromConstraints, materialTypedIdByNodeId, nodeIdsByMaterialTypedId, new Dictionary<int, NorrorelTypedId>());

        public bool IsBuiltFromConstraints => _builtFromConstraints;
        public bool IsBuiltFromComposition => !_builtFromConstraints;

        // Delegate properties from _tree
        public List<NorrorelTreeNode> TreeNodes => _tree.TreeNodes;
        public IEnumerable<NorrorelTreeNode> TreeNodesWithoutRoot => _tree.TreeNodesWithoutRoot;
        public IEnumerable<NorrorelTreeNode> TreeNodesReversed => _tree.TreeNodesReversed;
        public IEnumerable<NorrorelTreeNode> TreeNodesWithoutRootReversed => _tree.TreeNodesWithoutRootReversed;

        // Delegate methods from _tree
        public IEnumerable<int> GetMainLevelNodeIds() => _tree.GetMainLevelNodeIds();
        public IEnumerable<int> GetChildNodeIdsForParent(int parentNodeId) => _tree.GetChildNodeIdsForParent(parentNodeId);
        public int GetLastIndexForBranchStartingAt(int nodeIndex) => _tree.GetLastIndexForBranchStartingAt(nodeIndex);
        public int GetFirstIndexAfterNodeAndItsChildren(int nodeIndex) => _tree.GetFirstIndexAfterNodeAndItsChildren(nodeIndex);
        public int GetFirstNodeIdAfterNodeAndItsChildren(int nodeId) => _tree.GetFirstNodeIdAfterNodeAndItsChildren(nodeId);
        public IEnumerable<int> GetParentNodeIds(int nodeId) => _tree.GetParentNodeIds(nodeId);

        public void OrderTree() => _tree.OrderTree();
        public void DisableOrderingOnUpdates() => _tree.DisableOrderingOnUpdates();
        public void EnableOrderingOnUpdates() => _tree.EnableOrderingOnUpdates();

        public bool ContainsMaterial(NorrorelTypedId materialTypedId)
        {
            // Node 0 is skipped, so a material mapped only to the root counts as absent.
            return TryGetNodeIdsForTypedId(materialTypedId, out var nodeIds) && nodeIds.Any(nodeId => nodeId != 0); // Exclude root node
        }
        
        public bool ContainsMaterialOnLevel(NorrorelTypedId materialTypedId, int parentNodeId)
        {
            // Listed node ids that the tree lookup lacks are ignored rather than throwing.
            return TryGetNodeIdsForTypedId(materialTypedId, out var nodeIds) && nodeIds.Any(nodeId => _tree.TreeNodeByNodeId.TryGetValue(nodeId, out var node) && node.ParentNodeId == parentNodeId);
        }

        public bool ContainsMaterialOnMainLevel(NorrorelTypedId materialTypedId)
        {
            // Parent id 0 is the root, so this checks only the root's direct children.
            return ContainsMaterialOnLevel(materialTypedId, 0);
        }

        public List<int> GetNodeIdsForTypedId(NorrorelTypedId typedId)
        {
            // Returns the live list held by the index, so changing it changes this tree's mapping.
            return _nodeIdsByMaterialTypedId.TryGetValue(typedId, out var nodeIds) ? nodeIds : throw new KeyNotFoundException($"{nameof(NorrorelTypedId)} {typedId}");
        }

        public int GetNodeIdForTypedId(NorrorelTypedId typedId, int parentNodeId)
        {
            // Single throws when the material has no node, or more than one node, under the given
            // parent.
            return _nodeIdsByMaterialTypedId.TryGetValue(typedId, out var nodeIds) ? nodeIds.Single(nodeId => _tree.TreeNodeByNodeId.TryGetValue(nodeId, out var node) && node.ParentNodeId == parentNodeId) : throw new KeyNotFoundException($"{nameof(NorrorelTypedId)} {typedId}");
        }

        public bool TryGetNodeIdsForTypedId(NorrorelTypedId typedId, out List<int> nodeIds)
        {
            return _nodeIdsByMaterialTypedId.TryGetValue(typedId, out nodeIds);
        }

        /// <summary>
        /// With original set, a node that was replaced yields its first material. Otherwise, or if
        /// the node was never replaced, it yields the current material. It throws only when the
        /// current map lacks the node.
        /// </summary>
        public NorrorelTypedId GetTypedIdForNodeId(int nodeId, bool original = false)
        {
            NorrorelTypedId typedId = NorrorelTypedId.None;
            bool found = false;
            if (original)
            {
                found = _originalMaterialTypedIdByNodeId.TryGetValue(nodeId, out typedId);
            }
            if (!found && !_materialTypedIdByNodeId.TryGetValue(nodeId, out typedId))
            {
                throw new KeyNotFoundException($"NodeId {nodeId}");
            }

            return typedId;
        }

        public List<NorrorelTypedId> GetActiveProductsMappedFromProductMasters()
        {
            // Yields the current material of each node whose first material was a product master;
            // for example, node 5 first held master P and now holds X, so the result contains X.
            return _originalMaterialTypedIdByNodeId.Where( x => x.Value.IsProductMaster()).Select(x => _materialTypedIdByNodeId.GetValueForKey(x.Key)).ToList();
        }

        public void ReplaceTypedIdForNodeId(int nodeId, NorrorelTypedId oldTypedId, NorrorelTypedId newTypedId, bool validate = true)
        {
            // An identical old and new id returns early and records no original.
            if (oldTypedId == newTypedId)
            {
                return;
            }

            if (!_materialTypedIdByNodeId.TryGetValue(nodeId, out var typedId))
            {
                throw new KeyNotFoundException($"NodeId {nodeId}");
            }

            // With validate false, the caller's oldTypedId may differ from the node's real
            // material. It is still the value stored as original below, while the index is updated
            // using the real current id typedId.
            if (validate && oldTypedId != typedId)
            {
                throw new KeyNotFoundException($"{nameof(NorrorelTypedId)} {oldTypedId}");
            }

            // Only the first replacement is recorded, so a chain A to B to C keeps A as the
            // original.
            if (!_originalMaterialTypedIdByNodeId.ContainsKey(nodeId))
            {
                _originalMaterialTypedIdByNodeId[nodeId] = oldTypedId;
            }

            _materialTypedIdByNodeId[nodeId] = newTypedId;

            // The indexer throws if the reverse index has no entry for the node's current
            // material.
            var oldTypedIdNodeIds = _nodeIdsByMaterialTypedId[typedId];
            // Removing the whole key when this is the last node keeps GetMaterialTypedIds from
            // returning materials with no nodes.
            if (oldTypedIdNodeIds.Count > 1)
            {
                oldTypedIdNodeIds.Remove(nodeId);
            }
            else
            {
                _nodeIdsByMaterialTypedId.Remove(typedId);
            }

            // Creates the list if needed; the Contains check stops the node id being listed twice.
            var newTypedIdNodeIds = _nodeIdsByMaterialTypedId.GetOrAddValueForKey(newTypedId, () => new());
            if (!newTypedIdNodeIds.Contains(nodeId))
            {
                newTypedIdNodeIds.Add(nodeId);
            }
        }

        public IEnumerable<int> GetOriginalProductMasterIds()
        {
            // Yields one Id per recorded node, so a product master replaced on several nodes
            // appears several times.
            return _originalMaterialTypedIdByNodeId.Values.Where(typedId => typedId.DomainTypeName == BestmixDomainType.ProductMaster.Name).Select(typedId => typedId.Id);
        }

        public int GetMainLevelNodeIdForTypedId(NorrorelTypedId materialTypedId)
        {
            // Throws if no main-level node holds the material or several do. GetTypedIdForNodeId
            // also throws for a main-level node missing from the map.
            return GetMainLevelNodeIds().Single(nodeId => GetTypedIdForNodeId(nodeId) == materialTypedId);
        }

        public bool TryGetMainLevelNodeIdForTypedId(NorrorelTypedId materialTypedId, out int nodeId)
        {
            // FirstOrDefault yields 0 when nothing matches. 0 is then turned into int.MinValue, so
            // the method returns false with nodeId set to int.MinValue.
            nodeId = GetMainLevelNodeIds().FirstOrDefault(a => GetTypedIdForNodeId(a) == materialTypedId);
            if (nodeId == default)
            {
                nodeId = int.MinValue; // Indicate error
            }
            return nodeId != int.MinValue;
        }

        public IEnumerable<NorrorelTypedId> GetMaterialTypedIds()
        {
            // Every key equal to the root's material is dropped, including when that material also
            // sits on other nodes.
            var rootTypedId = _materialTypedIdByNodeId.GetValueForKey(0);
            return _nodeIdsByMaterialTypedId.Keys.Where(typedId => typedId != rootTypedId); // exclude root typedId
        }

        public IEnumerable<NorrorelTreeNode> GetTreeNodesForInclude(int includeNodeId)
        {
            // This is an iterator, so the exception is raised when enumeration starts, not at the
            // call.
            if (!_tree.TreeNodeByNodeId.TryGetValue(includeNodeId, out var includeNode))
            {
                throw new KeyNotFoundException($"NodeId {includeNodeId}");
            }

            // Yields the node's descendants but not the node itself, relying on a branch occupying
            // TreeNodes contiguously from its index up to GetLastIndexForBranchStartingAt.
            var iNode = TreeNodes.IndexOf(includeNode);
            var iLast = GetLastIndexForBranchStartingAt(iNode);
            for (var i = iNode + 1; i <= iLast; i++)
            {
                var node = TreeNodes[i];
                yield return node;
            }
        }

        public IEnumerable<NorrorelTypedId> GetMaterialTypedIdsForInclude(NorrorelTypedId includeTypedId)
        {
            // Only the first node holding the include is walked; its other occurrences are not
            // visited. An unknown include throws at first enumeration.
            var nodeId = GetNodeIdsForTypedId(includeTypedId).First();
            var treeNodesForInclude = GetTreeNodesForInclude(nodeId);
            foreach (var node in treeNodesForInclude)
            {
                var typedId = _materialTypedIdByNodeId[node.NodeId];
                yield return typedId;
            }
        }

        public IEnumerable<NorrorelTypedId> GetMaterialTypedIdsForNodeAndParents(int nodeId)
        {
            // -1 stands for no node and yields nothing. The node comes first, followed by its
            // parents in the order GetParentNodeIds returns. An id missing from the map throws
            // when enumerated.
            if (nodeId == -1)
            {
                return Enumerable.Empty<NorrorelTypedId>();
            }

            return _tree.GetParentNodeIds(nodeId).Prepend(nodeId).Select(p => _materialTypedIdByNodeId[p]);
        }

        public IEnumerable<NorrorelTypedId> GetMaterialTypedIdsForParents(int nodeId)
        {
            // The root (0) has no parents and -1 means no node, so both yield nothing.
            if (nodeId == -1 || nodeId == 0)
            {
                return Enumerable.Empty<NorrorelTypedId>();
            }

            return _tree.GetParentNodeIds(nodeId).Select(parentNodeId => _materialTypedIdByNodeId[parentNodeId]);
        }

        public List<int> GetNodeIdsForMaterialInParent(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId)
        {
            // Keeps the material's nodes that are direct children of any node holding the parent
            // formula; for example, F at 3 and 8 and M at 4, 9 and 12, with 4 under 3 and 9 under
            // 8, gives [4, 9]. Throws if either id is unknown.
            var forMaterialNodeIds = GetNodeIdsForTypedId(materialTypedId);
            return GetNodeIdsForTypedId(parentFormulaTypedId)
                .SelectMany(GetChildNodeIdsForParent)
                .Intersect(forMaterialNodeIds).ToList();
        }

        /// <summary>
        /// Adds an ingredient (which can be used in multiple places) to the tree (at the same level siblings of the same ingredient also have the same parent node)
        /// Can not be used for formulas (can only be used for special purposes with formulas)
        /// </summary>
        /// <param name="parentNodeId"></param>
        /// <param name="materialTypedId"></param>
        /// <returns>Newly added node id</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public int AppendIngredientToParent(int parentNodeId, NorrorelTypedId materialTypedId)
        {
            if (!materialTypedId.IsIngredient())
            {
                throw new InvalidOperationException("AppendIngredientToParent should only be used for ingredients");
            }

            // The parent's child count as position appends after the existing children; for
            // example, 3 children gives position 3.
            var siblingPosition = _tree.GetChildCountForParent(parentNodeId); // append
            return InsertMaterialInParent(parentNodeId, siblingPosition, materialTypedId).NodeId;
        }
    
        public int AppendBranchToParent(int parentNodeId, MaterialTree branch)
        {
            var firstNodeId = 0;
            // Maps branch node ids to new ids in this tree. It is seeded with -1, the branch
            // root's parent, so the root lands under parentNodeId. The indexer below needs each
            // parent to come before its children in branch.TreeNodes.
            var newParentNodeIds = new Dictionary<int, int>
            {
                { -1, parentNodeId }
            };
            foreach (var node in branch.TreeNodes)
            {
                // Only the branch root is appended after the target's existing children; other
                // nodes keep their positions within their copied parent.
                var siblingPosition = node.NodeId == 0 ? _tree.GetChildCountForParent(parentNodeId) : node.SiblingPosition; // append at the end of the children below main level parent
                // The material comes from the branch's map, but the insert updates this tree's
                // maps. The branch's recorded originals are not carried over.
                var typedId = branch._materialTypedIdByNodeId[node.NodeId];
                var newParentNodeId = newParentNodeIds[node.ParentNodeId];
                // The first inserted node is the branch root, and its new id is returned.
                var newNode = InsertMaterialInParent(newParentNodeId, siblingPosition, typedId);
                if (firstNodeId == 0)
                {
                    firstNodeId = newNode.NodeId;
                }
                newParentNodeIds[node.NodeId] = newNode.NodeId;
            }
            return firstNodeId;
        }

        public MaterialTree CreateBranchForNodeId(int nodeId)
        {
            // Node 0 is rejected because the chosen node itself becomes node 0 of the new tree.
            if (nodeId == 0)
            {
                throw new InvalidOperationException("Can not create branch for root NorrorelTreeNode");
            }

            if (!_tree.TreeNodeByNodeId.TryGetValue(nodeId, out var node))
            {
                throw new KeyNotFoundException($"NodeId {nodeId}");
            }

            var nodeIndex = TreeNodes.IndexOf(node);
            var nodeLastIndex = GetLastIndexForBranchStartingAt(nodeIndex);
            // The chosen node's material is mapped to node 0 of the branch, in both directions.
            var typedId = _materialTypedIdByNodeId[nodeId];

            var dict = new Dictionary<int, NorrorelTypedId> { { 0, typedId } };
            var listInDict = new Dictionary<NorrorelTypedId, List<int>> { { typedId, new List<int> { 0 } } };

            var branch = new MaterialTree(new NorrorelTree(), _builtFromConstraints, dict, listInDict);
            // Old node id to new node id, seeded so that the chosen node's direct children attach
            // to the branch root 0.
            var newParentNodeIds = new Dictionary<int, int>{{ nodeId, 0 }};
            // Descendants are copied in TreeNodes order, so each parent is already in the map when
            // its child arrives; the chosen node's own siblings are not included.
            for (var i = nodeIndex + 1; i <= nodeLastIndex; i++)
            {
                var childNode = TreeNodes[i];
                var childTypedId = _materialTypedIdByNodeId[childNode.NodeId];
                var newParentNodeId = newParentNodeIds[childNode.ParentNodeId];
                var newNode = branch.InsertMaterialInParent(newParentNodeId, childNode.SiblingPosition, childTypedId);
                newParentNodeIds[childNode.NodeId] = newNode.NodeId;
                // Keep original domain ids after copying
                if (_originalMaterialTypedIdByNodeId.TryGetValue(childNode.NodeId, out var domainTypedId))
                {
                    // Keyed by the new node id, because nodes are renumbered in the branch.
                    branch._originalMaterialTypedIdByNodeId.Add(newNode.NodeId, domainTypedId);
                }
            }
            newParentNodeIds.Clear();

            return branch;
        }

        private NorrorelTreeNode InsertMaterialInParent(int parentNodeId, int siblingPosition, NorrorelTypedId materialTypedId)
        {
            // A new material gets an empty list here, and the new node id is appended to it after
            // insertion.
            var nodeIdsForTypedId = _nodeIdsByMaterialTypedId.GetOrAddValueForKey(materialTypedId, () => new List<int>());
            // Ensure that multiple instances of the same material (that is present in multiple places in the tree and that has the same MaterialTypedId but different NodeIds) are cloned
            NorrorelTreeNode newNode;
            if (nodeIdsForTypedId.Any())
            {
                // The first existing node of the same material is passed to AddSingleNode together
                // with the position.
                var similarTreeNodeExistsInTree = _tree.TreeNodeByNodeId.GetValueForKey(nodeIdsForTypedId.First());
                newNode = _tree.AddSingleNode(parentNodeId, siblingPosition, similarTreeNodeExistsInTree);
            }
            else
            {
                newNode = _tree.AddSingleNode(parentNodeId, siblingPosition);
            }
            // Dictionary.Add throws if the tree hands back a node id that is already mapped.
            _materialTypedIdByNodeId.Add(newNode.NodeId, materialTypedId);
            nodeIdsForTypedId.Add(newNode.NodeId);
            return newNode;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public MaterialTree Clone()
        {
            // Each list is copied so that edits to the clone's index do not reach this one.
            var nodeIdsByTypedIdClone = new Dictionary<NorrorelTypedId, List<int>>();
            foreach (var kvNodeIdsByTypedId in _nodeIdsByMaterialTypedId)
            {
                nodeIdsByTypedIdClone.Add(kvNodeIdsByTypedId.Key, kvNodeIdsByTypedId.Value.ToList());
            }
          
            // The node map is copied, but the clone's original-material map starts empty because
            // the constructor always creates a new one.
            return new MaterialTree(_tree.Clone(), _builtFromConstraints,  new Dictionary<int, NorrorelTypedId>(_materialTypedIdByNodeId), nodeIdsByTypedIdClone);
        }

        public MaterialTreeDTO ToDTO()
        {
            // Hands over the live node list and dictionaries, not copies.
            return new MaterialTreeDTO(_tree.TreeNodes, _builtFromConstraints, _materialTypedIdByNodeId, _originalMaterialTypedIdByNodeId);
        }

        public static MaterialTree FromDTO(MaterialTreeDTO dto)
        {
            // The reverse index is rebuilt by grouping nodes on their material, so it matches the
            // DTO's node map exactly.
            var tree = new NorrorelTree(dto.TreeNodes);
            // Recreate the _nodeIdsByMaterialTypedId dict
            var nodeIdsByTypedId = dto.MaterialTypedIdByNodeId
                .GroupBy(kv => kv.Value) // Group by the NorrorelTypedId
                .ToDictionary(
                    g => g.Key, // The NorrorelTypedId
                    g => g.Select(x => x.Key).ToList() // All node IDs with that NorrorelTypedId
                );

            // The DTO's node map becomes this tree's map directly.
            var mt = new MaterialTree(tree, dto.BuiltFromConstraints, dto.MaterialTypedIdByNodeId, nodeIdsByTypedId);
            dto.OriginalMaterialTypedIdByNodeId.ForEach(kv => mt._originalMaterialTypedIdByNodeId[kv.Key] = kv.Value);

            return mt;
        }
    }

    /// <summary>
    /// Serializable snapshot of a MaterialTree; the reverse index is omitted because FromDTO
    /// rebuilds it.
    /// </summary>
    public class MaterialTreeDTO
    {
        /// <summary>
        /// Lets System.Text.Json fill the get-only properties through the constructor parameters,
        /// matched by name.
        /// </summary>
        [JsonConstructor]
        public MaterialTreeDTO(List<NorrorelTreeNode> treeNodes, bool builtFromConstraints, Dictionary<int, NorrorelTypedId> materialTypedIdByNodeId, Dictionary<int, NorrorelTypedId> originalMaterialTypedIdByNodeId)
            => (TreeNodes, BuiltFromConstraints, MaterialTypedIdByNodeId, OriginalMaterialTypedIdByNodeId) = (treeNodes,  builtFromConstraints,materialTypedIdByNodeId, originalMaterialTypedIdByNodeId);

        public List<NorrorelTreeNode> TreeNodes { get; }
        public bool BuiltFromConstraints { get; }
        public Dictionary<int, NorrorelTypedId> MaterialTypedIdByNodeId { get; }
        public Dictionary<int, NorrorelTypedId> OriginalMaterialTypedIdByNodeId { get; }
    }
}
