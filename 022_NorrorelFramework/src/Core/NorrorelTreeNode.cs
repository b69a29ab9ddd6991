/*
 * Describes one position in a tree: its own node id, the hierarchical id it shares with copies of
 * the same item, its parent's node id, and its place among siblings. These are serialized under
 * short JSON names.
 */
using Newtonsoft.Json;
using System;

namespace Norrorel.Framework.Core
{
    public class NorrorelTreeNode : IEquatable<NorrorelTreeNode>
    {
        public const int RootNodeId = 0;
        public const int RootHierarchicalId = 0;
        /// <summary>
        /// Ancestor walks in NorrorelTree stop when they reach this parent id.
        /// </summary>
        public const int RootParentNodeId = -1;
        public const int RootSiblingPosition = 0;

        [JsonConstructor]
        public NorrorelTreeNode(int nodeId, int hierarchicalId, int parentNodeId, int siblingPosition)
        {
            NodeId = nodeId;
            HierarchicalId = hierarchicalId;
            ParentNodeId = parentNodeId;
            SiblingPosition = siblingPosition;
        }

        [JsonProperty(PropertyName = "Id")]
        public int NodeId { get; }

        [JsonProperty(PropertyName = "H")]
        public int HierarchicalId { get; }

        [JsonProperty(PropertyName = "P")]
        public int ParentNodeId { get; }

        /// <summary>
        /// Settable because inserting a sibling shifts the positions of later siblings.
        /// </summary>
        [JsonProperty(PropertyName = "S")]
        public int SiblingPosition { get; set; }

        /// <summary>
        /// Equality and the hash use NodeId only, so two nodes with the same id are equal whatever
        /// their parent or position.
        /// </summary>
        public override int GetHashCode() => NodeId;

        public override bool Equals(object obj)
        {
            var other = obj as NorrorelTreeNode;

            return other != null && Equals(other);
        }

        public bool Equals(NorrorelTreeNode other)
        {
            return other != null && NodeId == other.NodeId;
        }

        public static bool IsRoot(NorrorelTreeNode treeNode) => treeNode.NodeId == 0 && treeNode.ParentNodeId == -1;
    }
}
