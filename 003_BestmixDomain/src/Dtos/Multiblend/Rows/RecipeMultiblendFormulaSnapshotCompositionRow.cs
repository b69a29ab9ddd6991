/*
 * Holds one material line of a multiblend formula snapshot that also sits in a tree. Tree position
 * comes from a NorrorelTreeNode, material facts from an IMaterial, and per-material values from a
 * list kept by reference. The constructors chain so SetHierarchical runs before any material data
 * is set, and SetMaterial then fills the descriptive fields and the type flags that drive Image.
 * Identity is the tree node id alone, so two rows for the same material at different nodes keep
 * distinct DomainKeys. Every setter skips unchanged values and otherwise notifies itself and each
 * computed property that reads it.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendFormulaSnapshotCompositionRow : OverwritableObject, IHierarchical, IMultiblendSnapshotRow, IHasDisplaySequence
    {
        private int _materialId;
        private string _materialTypeName;
        private int _dimensionId;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _materialSite;
        private string _materialCustomer;
        private int? _materialVersion;
        private bool _isProduct;
        private bool _isIngredient;
        private bool _isFixedRecipe;
        private bool _isManualRecipe;
        private bool _activeVersion;
        private bool _isTopRow;

        private List<RecipeMultiblendSnapshotValue> _snapshotValues;
        private List<string> _customColors;
        private string _imageOverride;
        private int _hierarchicalId;
        private int? _parentId;
        private int _siblingPosition;
        private double? _displaySequence;


        /// <summary>
        /// Used by Json deserialization. Tree and material fields then arrive only through the
        /// setters, and Image and DataType follow from them.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendFormulaSnapshotCompositionRow() { }


        /// <summary>
        /// Fills only HierarchicalId, ParentId and SiblingPosition, and leaves every material field
        /// at its default.
        /// </summary>
        public RecipeMultiblendFormulaSnapshotCompositionRow(NorrorelTreeNode treeNode) => SetHierarchical(treeNode);

        /// <summary>
        /// After the chained constructor sets the tree position, MaterialId and MaterialTypeName
        /// are set here, because SetMaterial does not copy them. A null material throws on the Id
        /// read at this point.
        /// </summary>
        public RecipeMultiblendFormulaSnapshotCompositionRow(NorrorelTreeNode treeNode, IMaterial material,
            List<RecipeMultiblendSnapshotValue> materialValues, int dimensionId) : this(treeNode)
        {
            MaterialId = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            DimensionId = dimensionId;

            SetMaterial(material);
            SnapshotValues = materialValues;
        }

        /// <summary>
        /// Built from NodeId only, so the material, dimension and values take no part in identity.
        /// HierarchicalId's setter notifies this key.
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
                // MaterialTypedId reads this id, so it is notified before MaterialId.
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        [RequiredField, ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Combines the type name and the id on every read. Both setters notify it, and it is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        [ProtectedField]
        public int DimensionId
        {
            get => _dimensionId;
            set
            {
                if (_dimensionId == value) return;
                _dimensionId = value;
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        /// <summary>
        /// The optional facets use as-casts, so a material without IHasSite, IHasCustomer or
        /// IHasVersion leaves MaterialSite, MaterialCustomer or MaterialVersion null. The type
        /// flags come from the type name through DomainTypeHelper, not from the material's runtime
        /// type.
        /// </summary>
        private void SetMaterial([NotNull] IMaterial material)
        {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText;
            MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            MaterialVersion = (material as IHasVersion)?.Version;
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            // Reads the IsProduct property assigned just above, so this line must stay after it.
            // The && skips the ListProduct cast for non-products, but a product-named material
            // that is not a ListProduct throws InvalidCastException.
            ActiveVersion = IsProduct && ((ListProduct)material).ActiveVersion;

            // The same guard applies to recipes: the ListRecipe casts run only when the type name
            // is a recipe type, and then the material must be a ListRecipe.
            var isRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
            IsFixedRecipe = isRecipe && ((ListRecipe) material).IsFixedInc;
            IsManualRecipe = isRecipe && ((ListRecipe) material).IsManualInc;
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return;
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string MaterialSite
        {
            get => _materialSite;
            set
            {
                if (string.Equals(_materialSite, value, StringComparison.Ordinal)) return;
                _materialSite = value;
                NotifyOfPropertyChange(nameof(MaterialSite));
            }
        }

        public string MaterialCustomer
        {
            get => _materialCustomer;
            set
            {
                if (string.Equals(_materialCustomer, value, StringComparison.Ordinal)) return;
                _materialCustomer = value;
                NotifyOfPropertyChange(nameof(MaterialCustomer));
            }
        }

        public int? MaterialVersion
        {
            get => _materialVersion;
            set
            {
                // Nullable int comparison: null equals null, and null versus 0 counts as a change.
                if (_materialVersion == value) return;
                _materialVersion = value;
                NotifyOfPropertyChange(nameof(MaterialVersion));
            }
        }

        public bool IsProduct
        {
            get => _isProduct;
            set
            {
                if (_isProduct == value) return;
                _isProduct = value;
                // Image reads this flag, so each of the five flag setters and ImageOverride also
                // notify Image.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsProduct));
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
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }

        public bool IsFixedRecipe
        {
            get => _isFixedRecipe;
            set
            {
                if (_isFixedRecipe == value) return;
                _isFixedRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsFixedRecipe));
            }
        }

        public bool IsManualRecipe
        {
            get => _isManualRecipe;
            set
            {
                if (_isManualRecipe == value) return;
                _isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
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
                NotifyOfPropertyChange(nameof(ActiveVersion));
            }
        }

        public bool IsTopRow
        {
            get => _isTopRow;
            set
            {
                if (_isTopRow == value) return;
                _isTopRow = value;
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(IsTopRow));
            }
        }
        
        /// <summary>
        /// The first match wins. An override that IsNotNullOrEmpty accepts is looked up by name;
        /// otherwise ActiveVersion gives ActiveProduct, IsProduct gives Product, IsIngredient gives
        /// Ingredient, IsFixedRecipe gives FixedRecipe, IsManualRecipe gives RecipeManual, and
        /// anything else gives Recipe. For example, a product with ActiveVersion false and no
        /// override gives Product. A recipe with both IsFixedInc and IsManualInc true gives
        /// FixedRecipe, because the fixed test comes first.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => !ImageOverride.IsNotNullOrEmpty()
            ? !ActiveVersion
                ? !IsProduct
                    ? !IsIngredient
                        ? !IsFixedRecipe
                            ? !IsManualRecipe
                                ? (NorrorelImage) BestmixImage.Recipe
                                : BestmixImage.RecipeManual
                            : BestmixImage.FixedRecipe
                        : BestmixImage.Ingredient
                    : BestmixImage.Product
                : BestmixImage.ActiveProduct
            : NorrorelImage.GetByName(ImageOverride);

        public List<RecipeMultiblendSnapshotValue> SnapshotValues
        {
            get => _snapshotValues;
            set
            {
                // This is a reference check, since List does not override Equals. Edits made in
                // place to the list passed to the constructor raise no notification, and neither
                // do such edits to CustomColors.
                if (Equals(_snapshotValues, value)) return;
                _snapshotValues = value;
                NotifyOfPropertyChange(nameof(SnapshotValues));
            }
        }

        public List<string> CustomColors
        {
            get => _customColors;
            set
            {
                if (Equals(_customColors, value)) return;
                _customColors = value;
                NotifyOfPropertyChange(nameof(CustomColors));
            }
        }

        public string ImageOverride
        {
            get => _imageOverride;
            set
            {
                if (string.Equals(_imageOverride, value, StringComparison.Ordinal)) return;
                _imageOverride = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ImageOverride));
            }
        }

        public int HierarchicalId
        {
            get => _hierarchicalId;
            set
            {
                if (_hierarchicalId == value) return;
                _hierarchicalId = value;
                // NodeId and DomainKey both read this value, so changing the tree id changes the
                // row's identity, and all three names are notified.
                NotifyOfPropertyChange(nameof(NodeId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(HierarchicalId));
            }
        }

        public int? ParentId
        {
            get => _parentId;
            set
            {
                // Equals on boxed int? values compares by value, so null to null counts as
                // unchanged.
                if (Equals(_parentId, value)) return;
                _parentId = value;
                NotifyOfPropertyChange(nameof(ParentId));
            }
        }

        public int SiblingPosition
        {
            get => _siblingPosition;
            set
            {
                if (_siblingPosition == value) return;
                _siblingPosition = value;
                NotifyOfPropertyChange(nameof(SiblingPosition));
            }
        }

        /// <summary>
        /// Copies the three tree coordinates from the node. ParentNodeId is stored as given in the
        /// nullable ParentId.
        /// </summary>
        private void SetHierarchical(NorrorelTreeNode treeNode)
        {
            HierarchicalId = treeNode.NodeId;
            ParentId = treeNode.ParentNodeId;
            SiblingPosition = treeNode.SiblingPosition;
        }

        public double? DisplaySequence
        {
            get => _displaySequence;
            set
            {
                if (Equals(_displaySequence, value)) return;
                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        /// <summary>
        /// Top rows report Text and all others report Numeric. IsTopRow's setter notifies this
        /// property.
        /// </summary>
        [JsonIgnore] public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
    }
}
