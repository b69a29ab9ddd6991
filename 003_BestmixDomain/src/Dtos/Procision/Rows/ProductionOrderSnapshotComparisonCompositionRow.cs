/*
 * Holds one row of a hierarchical composition comparison: a material placed at a tree node, with
 * its descriptive fields and a list of snapshot values. The tree-node constructor copies the node
 * id, parent id and sibling position. The full constructor then copies the material's id, type
 * name, code, descriptions, site, version and ingredient/product flags, and attaches the values
 * last. Every setter returns early on an unchanged value and otherwise raises change
 * notifications, including ones for the computed properties that read it (Image, DataType, NodeId,
 * DomainKey). The row's key comes from the tree node id rather than the material id, so one
 * material can appear at several nodes with distinct keys.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderSnapshotComparisonCompositionRow : OverwritableObject, IHierarchical, IProductionOrderSnapshotRow
    {
        private int _materialId;
        private string _materialTypeName;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _materialSite;
        private int? _materialVersion;
        private bool _isProduct;
        private bool _isIngredient;
        private bool _activeVersion;
        private bool _isFixedRecipe;
        private bool _isManualRecipe;
        /// <summary>
        /// Backs IsTopRow, which switches DataType between Text and Numeric.
        /// </summary>
        private bool _isTopRow;
        private List<string> _customColors;
        
        // Hierarchical Interface
        private int _hierarchicalId;
        /// <summary>
        /// Copied from the tree node's ParentNodeId; nullable, so a node may carry no parent id.
        /// </summary>
        private int? _parentId;
        private int _siblingPosition;

        /// <summary>
        /// Held by reference; the setter compares list references, not contents.
        /// </summary>
        private List<ProductionOrderSnapshotValue> _snapshotValues;
        private double? _displaySequence;

        /// <summary>
        /// Used for JSON deserialization; leaves every field at its default, including the
        /// hierarchy ids, until the serializer fills them.
        /// </summary>
        [JsonConstructor]
        public ProductionOrderSnapshotComparisonCompositionRow() { }

        public ProductionOrderSnapshotComparisonCompositionRow(NorrorelTreeNode treeNode)
        {
            SetHierarchical(treeNode);
        }
        
        /// <summary>
        /// Chains to the tree-node constructor, so the hierarchy is set before any material data.
        /// The material must be non-null, and a material whose type name counts as a product must
        /// be a ListProduct, or SetMaterial throws on the cast.
        /// </summary>
        public ProductionOrderSnapshotComparisonCompositionRow(
            NorrorelTreeNode treeNode, 
            IMaterial material, 
            List<ProductionOrderSnapshotValue> materialValues) : this(treeNode)
        {
            // Id and type name are set here, outside SetMaterial, which copies only the
            // descriptive and flag fields.
            MaterialId = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            SetMaterial(material);
            SnapshotValues = materialValues;
        }

        /// <summary>
        /// Built from NodeId alone, which is why the HierarchicalId setter also notifies DomainKey.
        /// </summary>
        public string DomainKey => CreateDomainKey(NodeId);
        
        [DomainKeyField(1), ProtectedField]
        public int NodeId => HierarchicalId;
        
        [ProtectedField]
        public int MaterialId
        {
            get => _materialId; 
            set
            {
                if (_materialId == value) return;
                _materialId = value;
                NotifyOfPropertyChange();
            }
        }
        
        [RequiredField, ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // The comparison ignores case, so changing "Premix" to "PREMIX" keeps the old text
                // and raises no notification.
                if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange();
            }
        }

        private void SetMaterial(IMaterial material)
        {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText ;
            // Read only when the material implements IHasSite; otherwise, or when its Site is
            // null, MaterialSite becomes null.
            MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            // Null when the material does not implement IHasVersion.
            MaterialVersion = (material as IHasVersion)?.Version;
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
            // IsProduct must already be set by the line above; the && short-circuits, so the
            // ListProduct cast runs only for products.
            ActiveVersion = IsProduct && ((ListProduct) material).ActiveVersion;
        }
        public string Code
        {
            get => _code; 
            set
            {
                if (string.Equals(_code, value, StringComparison.OrdinalIgnoreCase)) return;
                _code = value;
                NotifyOfPropertyChange();
            }
        }
        
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.OrdinalIgnoreCase)) return;
                _description = value;
                NotifyOfPropertyChange();
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.OrdinalIgnoreCase)) return;
                _extendedDescription = value;
                NotifyOfPropertyChange();
            }
        }
        
        public string MaterialSite
        {
            get => _materialSite; 
            set
            {
                if (string.Equals(_materialSite, value, StringComparison.OrdinalIgnoreCase)) return;
                _materialSite = value;
                NotifyOfPropertyChange();
            }
        }
        
        public int? MaterialVersion
        {
            get => _materialVersion; 
            set
            {
                if (_materialVersion == value) return;
                _materialVersion = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsProduct
        {
            get => _isProduct; 
            set
            {
                if (_isProduct == value) return;
                _isProduct = value;
                // Image reads this flag, so its listeners are told as well.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }

        public bool IsIngredient
        {
            get => _isIngredient; 
            set
            {
                if (_isIngredient == value) return;
                _isIngredient = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }
        
        public bool ActiveVersion
        {
            get => _activeVersion; 
            set
            {
                if (_activeVersion == value) return;
                _activeVersion = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }

        public bool IsFixedRecipe
        {
            get => _isFixedRecipe;
            set
            {
                if (_isFixedRecipe == value) return;
                _isFixedRecipe = value;
                NotifyOfPropertyChange();
            }
        }
        public bool IsManualRecipe
        {
            get => _isManualRecipe;
            set
            {
                if (_isManualRecipe == value) return;
                _isManualRecipe = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // ActiveVersion is checked first, then IsProduct, then IsIngredient: a product
                // with an active version gets ActiveProduct, a plain product gets Product, an
                // ingredient only gets Ingredient, and a row with no flag set gets None.
                if (ActiveVersion) return BestmixImage.ActiveProduct;
                
                if (IsProduct) return BestmixImage.Product;
                if (IsIngredient) return BestmixImage.Ingredient;
                
                return NorrorelImage.None;
            }
        }
        
        public bool IsTopRow 
        { 
            get => _isTopRow;
            set
            {
                if (_isTopRow == value) return;
                _isTopRow = value;
                // DataType is derived from this flag, so it is notified too.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange();
            }
        }

        public List<string> CustomColors
        {
            get => _customColors;
            set
            {
                // List does not override Equals, so only reference equality counts: a new list
                // with the same contents still replaces the old one and notifies, while changing
                // the current list in place raises nothing.
                if (Equals(_customColors, value)) return;
                _customColors = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Assigns through the setters, so each copied value raises its own notifications.
        /// </summary>
        private void SetHierarchical(NorrorelTreeNode treeNode)
        {
            HierarchicalId = treeNode.NodeId;
            ParentId = treeNode.ParentNodeId;
            SiblingPosition = treeNode.SiblingPosition;
        }

        public int HierarchicalId
        {
            get => _hierarchicalId; 
            set
            {
                if (_hierarchicalId == value) return;
                _hierarchicalId = value;
                // NodeId and DomainKey both derive from this id, so both are notified before the
                // property itself.
                NotifyOfPropertyChange(nameof(NodeId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }
        public int? ParentId
        {
            get => _parentId;
            set
            {
                if (_parentId == value) return;
                _parentId = value;
                NotifyOfPropertyChange();
            }
        }
        public int SiblingPosition
        {
            get => _siblingPosition; 
            set
            {
                if (_siblingPosition == value) return;
                _siblingPosition = value;
                NotifyOfPropertyChange();
            }
        }

        public List<ProductionOrderSnapshotValue> SnapshotValues
        {
            get => _snapshotValues; 
            set
            {
                if (Equals(_snapshotValues, value)) return;
                _snapshotValues = value;
                NotifyOfPropertyChange();
            }
        }
        
        public double? DisplaySequence
        {
            get => _displaySequence; 
            set
            {
                // Nullable comparison: null equals null and returns early, while null to 1.5
                // counts as a change.
                if (_displaySequence == value) return;
                _displaySequence = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Top rows are shown as text, every other row as numbers.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
    }
    
    /// <summary>
    /// Observable collection of these rows; the second constructor passes the given items to the
    /// base collection.
    /// </summary>
    public class ProductionOrderSnapshotComparisonCompositionRowCollection : NorrorelObservableCollection<ProductionOrderSnapshotComparisonCompositionRow>
    {
        public ProductionOrderSnapshotComparisonCompositionRowCollection() { }
        public ProductionOrderSnapshotComparisonCompositionRowCollection(IEnumerable<ProductionOrderSnapshotComparisonCompositionRow> items) : base(items) { }
    }
}
