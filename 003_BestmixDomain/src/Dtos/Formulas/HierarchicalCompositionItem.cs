/*
 * Models one node of a material composition tree: a material's domain type name and id, an
 * optional visual material id, and a link to its parent node. Path-like string keys are derived on
 * each read by joining values with Constants.DOMAINKEYSEPARATOR and walking up through Parent.
 * Setters skip unchanged values and otherwise call NotifyOfPropertyChange for the property and for
 * every derived key that reads it. Equality is structural and recurses up the parent chain.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class HierarchicalCompositionItem : OverwritableObject, IMetaModelObject, IEquatable<HierarchicalCompositionItem>
    {
        public HierarchicalCompositionItem()
        {
        }

        public HierarchicalCompositionItem(NorrorelTypedId materialTypedId)
        {
            DomainTypeName = materialTypedId.DomainTypeName;
            MaterialId = materialTypedId.Id;
        }

        public HierarchicalCompositionItem(NorrorelTypedId materialTypedId, int? visualMaterialId)
        {
            DomainTypeName = materialTypedId.DomainTypeName;
            MaterialId = materialTypedId.Id;
            VisualMaterialId = visualMaterialId;
        }

        public HierarchicalCompositionItem(NorrorelTypedId materialTypedId, HierarchicalCompositionItem parent, int? visualMaterialId)
        {
            DomainTypeName = materialTypedId.DomainTypeName;
            MaterialId = materialTypedId.Id;
            Parent = parent;
            VisualMaterialId = visualMaterialId;
        }
      
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(DomainTypeName, MaterialId);

        
        /// <summary>
        /// Covers only this node, not its ancestors. For type X, material 5 and visual 7 it joins
        /// X, 5 and 7; with no visual id it joins only X and 5.
        /// </summary>
        [JsonIgnore]
        public string HierarchyKey
        {
            get
            {
                if (VisualMaterialId != null)
                {
                    return string.Join(Constants.DOMAINKEYSEPARATOR, DomainTypeName, MaterialId, VisualMaterialId);
                }

                return string.Join(Constants.DOMAINKEYSEPARATOR, DomainTypeName, MaterialId);
            }
        }
        
        
        
        private int _materialId;

        [DatabaseFieldAttribute]
        [JsonProperty("MId")]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                if (_materialId == value) return;
                _materialId = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(HierarchicalId));
                NotifyOfPropertyChange(nameof(HierarchyKey));
                NotifyOfPropertyChange(nameof(LogicalHierarchicalId));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        private string _domainEntityType;

        [DatabaseFieldAttribute]
        [JsonProperty("DTN")]
        public string DomainTypeName
        {
            get => _domainEntityType;
            set
            {
                if (string.Equals(_domainEntityType, value)) return;
                _domainEntityType = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(HierarchicalId));
                NotifyOfPropertyChange(nameof(HierarchyKey));
                NotifyOfPropertyChange(nameof(LogicalHierarchicalId));
                NotifyOfPropertyChange(nameof(DomainTypeName));
            }
        }

        private HierarchicalCompositionItem _parent;

        [DatabaseFieldAttribute]
        [JsonProperty("P")]
        public HierarchicalCompositionItem Parent
        {
            get => _parent;
            set
            {
                // object.Equals calls the overridden structural Equals, so assigning a different
                // instance that equals the current parent keeps the old reference and fires
                // nothing.
                if (Equals(_parent, value)) return;
                _parent = value;
                // HierarchyKey is not notified because it does not read Parent.
                NotifyOfPropertyChange(nameof(HierarchicalId));
                NotifyOfPropertyChange(nameof(LogicalHierarchicalId));
                NotifyOfPropertyChange(nameof(Parent));
            }
        }

        private int? _visualMaterialId;

        [DatabaseFieldAttribute]
        [JsonProperty("VId")]
        public int? VisualMaterialId
        {
            get => _visualMaterialId;
            set
            {
                if (_visualMaterialId.Equals(value)) return;
                _visualMaterialId = value;
                // HierarchicalId is not notified here because it is built from MaterialTypedId,
                // which ignores the visual id.
                NotifyOfPropertyChange(nameof(HierarchyKey));
                NotifyOfPropertyChange(nameof(LogicalHierarchicalId));
                NotifyOfPropertyChange(nameof(VisualMaterialId));
            }
        }

        
        /// <summary>
        /// Recursively prefixes each ancestor's id. A node under a root gives the root's typed id,
        /// the separator, then its own typed id. Unlike LogicalHierarchicalId, it ignores
        /// VisualMaterialId at every level.
        /// </summary>
        [JsonIgnore]
        public string HierarchicalId
        {
            get
            {
                if (Parent != null)
                {
                    return string.Join(Constants.DOMAINKEYSEPARATOR, Parent?.HierarchicalId, MaterialTypedId);
                }

                return MaterialTypedId.ToString();
            }
        }

        [JsonIgnore]
        public string LogicalHierarchicalId => SetLogicalHierarchicalId();

        /// <summary>
        /// Same recursion as HierarchicalId, but joins HierarchyKey at each level. Two nodes that
        /// differ only in a visual id anywhere in the chain therefore get different results.
        /// </summary>
        private string SetLogicalHierarchicalId()
        {
            if (Parent != null)
            {
                return string.Join(Constants.DOMAINKEYSEPARATOR, Parent.LogicalHierarchicalId, HierarchyKey);
            }

            return HierarchyKey.ToString();
        }

        #region equality

        public bool Equals(HierarchicalCompositionItem other)
        {
            if (other is null)
            {
                return false;
            }

            if (MaterialId != other.MaterialId ||
                DomainTypeName != other.DomainTypeName ||
                VisualMaterialId != other.VisualMaterialId) return false;

            // Own fields already match here. The nodes are equal only when both are roots or their
            // parents are equal, which recurses to the top of each chain.
            if (Parent == null && other.Parent == null)
            {
                return true;
            }
            else if (Parent != null)
            {
                // If other.Parent is null, this returns false through the null check at the top.
                return Parent.Equals(other.Parent);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so a derived instance never equals a base one.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return this.Equals(obj as HierarchicalCompositionItem);
        }

        public override int GetHashCode()
        {
            // Start with a prime number to reduce the chance of
            // conflicting hash codes.
            var hashCode = 17;

            // Multiple each hash code by another prime number
            // and sum the results.
            hashCode = unchecked( hashCode * 23 + MaterialId.GetHashCode() );
            // VisualMaterialId is not hashed. Equal items still share MaterialId, DomainTypeName
            // and an equal parent, so their hashes stay equal.
            hashCode = unchecked(hashCode * 23 + (DomainTypeName != null ? DomainTypeName.GetHashCode() : 0) );
            // Hashing the parent recurses up the whole chain, so the cost grows with depth.
            hashCode = unchecked(hashCode * 23 + (Parent != null ? Parent.GetHashCode() : 0));

            return hashCode;
        }

        #endregion
    }
}
