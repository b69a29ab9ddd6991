/*
 * Represents one row of a snapshot composition view, identified by a material type name and
 * material id, with flags that mark it as a price, optimization status or concentrate total row.
 * Material-related display values (code, descriptions, version, status, image) are not stored;
 * each read resolves the material again through GetListObject from the base class and casts it to
 * the interface it needs. Because those values are computed on read, each setter raises change
 * notifications for every derived property that depends on it, not just for itself. Derived
 * properties carry JsonIgnore, so only the stored fields take part in Newtonsoft serialization.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
    public class SnapshotCompositionRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem,
        IHasDisplaySequence
    {
        #region Interfaces

        #region IHierarchicalTreeListViewItem

        #region HierarchicalKey

        private string _hierarchicalKey;

        /// <summary>
        /// Gets or sets the row hierarchical key.
        /// </summary>
        public string HierarchicalKey
        {
            get { return _hierarchicalKey; }
            set
            {
                // Ordinal comparison, so keys that differ only in letter case count as a change;
                // two nulls are equal and raise no notification.
                if (StringComparer.Ordinal.Equals(_hierarchicalKey, value)) return;
                _hierarchicalKey = value;
                NotifyOfPropertyChange(nameof(HierarchicalKey));
            }
        }

        #endregion

        #region ParentHierarchicalKey

        private string _parentHierarchicalKey;

        /// <summary>
        /// Gets or sets the parent row hierarchical key.
        /// </summary>
        public string ParentHierarchicalKey
        {
            get { return _parentHierarchicalKey; }
            set
            {
                if (StringComparer.Ordinal.Equals(_parentHierarchicalKey, value)) return;

                _parentHierarchicalKey = value; NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
            }
        }

        #endregion

        #endregion

        #region IHasDisplaySequence - DisplaySequence

        private double? _displaySequence;

        /// <summary>
        /// Gets or sets the row display sequence.
        /// </summary>
        public double? DisplaySequence
        {
            get { return _displaySequence; }
            set
            {
                // EqualityComparer on a nullable double treats two nulls as equal, so clearing an
                // already-null sequence does not notify.
                if (EqualityComparer<double?>.Default.Equals(_displaySequence, value)) return;
                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        #endregion

        #endregion

        #region Properties

        #region RecipeBaseCloneMaterialTypedId

        private NorrorelTypedId _recipeBaseCloneMaterialTypedId;

        /// <summary>
        /// Gets or sets the recipe base clone material typed id. If null there is no base recipe clone.
        /// </summary>
        /// <value>
        /// The recipe base clone material typed id.
        /// </value>
        public NorrorelTypedId RecipeBaseCloneMaterialTypedId
        {
            get { return _recipeBaseCloneMaterialTypedId; }
            set
            {
                if (_recipeBaseCloneMaterialTypedId == value) return;

                _recipeBaseCloneMaterialTypedId = value;
                NotifyOfPropertyChange(nameof(RecipeBaseCloneMaterialTypedId));
            }
        }

        #endregion

        #region MaterialId

        private int _materialId;

        /// <summary>
        /// Gets or sets the row material inc id.
        /// </summary>
        public int MaterialId
        {
            get { return _materialId; }
            set
            {
                if (_materialId == value) return;

                // Every material-derived property is computed from MaterialId on read, so all of
                // their names are raised here. IsRecipe, IsProduct and MaterialType are left out
                // because they depend only on MaterialTypeName.
                _materialId = value;
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("Code");
                NotifyOfPropertyChange("ExtendedDescription");
                NotifyOfPropertyChange("CustomerDescription");
                NotifyOfPropertyChange("SiteDescription");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("Description");
                NotifyOfPropertyChange("IsFixed");
                NotifyOfPropertyChange("IsManual");
                NotifyOfPropertyChange("IsBlocked");
                NotifyOfPropertyChange("MaterialId");
            }
        }

        #endregion

        #region IsEnzyme

        private bool _isEnzyme;

        /// <summary>
        /// Gets or sets a value indicating whether this row material is an enzyme.
        /// </summary>
        public bool IsEnzyme
        {
            get { return _isEnzyme; }
            set
            {
                if (_isEnzyme == value) return;

                _isEnzyme = value;
                // Image checks IsEnzyme first, so a change here can change the image even though
                // Image itself has no setter.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsEnzyme));
            }
        }

        #endregion

        #region IsActiveProduct

        private bool _isActiveProduct;

        /// <summary>
        /// Gets or sets a value indicating whether this row material is an active product.
        /// </summary>
        public bool IsActiveProduct
        {
            get { return _isActiveProduct; }
            set
            {
                if (_isActiveProduct == value) return;

                _isActiveProduct = value;
                // Image checks IsActiveProduct, so it is notified along with this flag.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsActiveProduct));
            }
        }

        #endregion

        #region HasAbsoluteComposition

        private bool _hasAbsoluteComposition;

        /// <summary>
        /// Gets or sets a value indicating whether the row's composition is absolute.
        /// </summary>
        /// <value>
        /// True if it is absolute; False if it is relative.
        /// </value>
        public bool HasAbsoluteComposition
        {
            get { return _hasAbsoluteComposition; }
            set
            {
                if (_hasAbsoluteComposition == value) return;

                _hasAbsoluteComposition = value;
                // Description reads HasAbsoluteComposition only for price rows, choosing between
                // the total-price and per-row price labels.
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(HasAbsoluteComposition));
            }
        }

        #endregion

        #region MaterialTypeName

        private string _materialTypeName;

        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                // The type name drives MaterialType, IsRecipe, IsProduct and, through them, the
                // Material lookup. That is why this list is a superset of the one raised by
                // MaterialId: it adds MaterialType, IsRecipe and IsProduct.
                if (StringComparer.Ordinal.Equals(_materialTypeName, value)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("Code");
                NotifyOfPropertyChange("ExtendedDescription");
                NotifyOfPropertyChange("CustomerDescription");
                NotifyOfPropertyChange("SiteDescription");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("Description");
                NotifyOfPropertyChange("IsRecipe");
                NotifyOfPropertyChange("IsFixed");
                NotifyOfPropertyChange("IsManual");
                NotifyOfPropertyChange("IsBlocked");
                NotifyOfPropertyChange("IsProduct");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        /// <summary>
        /// Resolved from MaterialTypeName on every read; only the name is serialized.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        #endregion

        #region IsConcentrate

        private bool _isConcentrate;

        /// <summary>
        /// Gets or sets a value indicating whether the row's material is a concentrate.
        /// </summary>
        public bool IsConcentrate
        {
            get { return _isConcentrate; }
            set
            {
                if (_isConcentrate == value) return;

                _isConcentrate = value;
                NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        #endregion

        #region IsRecipe

        /// <summary>
        /// Both flags come from the type name alone and need no list-object lookup.
        /// </summary>
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        #endregion

        #region Material

        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                // Without a type name there is nothing to look up, so Material is null. Every
                // property built on it then yields null, except Status, which yields an empty
                // string.
                if (MaterialTypeName == null) return null;
                // The `as` cast turns any lookup result that is not an IMaterial into null instead
                // of throwing.
                return GetListObject(MaterialType, MaterialId) as IMaterial;
            }
        }

        #endregion

        #region Image

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (IsEnzyme) return BestmixImage.Enzyme;
                if (IsProduct && IsBlocked) return BestmixImage.BlockedProduct;
                if (IsActiveProduct) return BestmixImage.ActiveProduct;
                if (IsBlocked) return BestmixImage.BlockedRecipe;
                if (IsFixed) return BestmixImage.FixedRecipe;
                if (IsManual) return BestmixImage.RecipeManual;

                return Material?.Image;
            }
        }

        #endregion

        #region IsFixed

        [JsonIgnore]
        private bool IsFixed
        {
            get
            {
                // The && short-circuits, so rows that are not recipes never perform the ListRecipe
                // lookup. The composition state is compared by its name string.
                return IsRecipe && GetListObject<ListRecipe>(MaterialId, true)
                    .CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
            }
        }
        #endregion

        #region IsManual

        [JsonIgnore]
        private bool IsManual
        {
            get
            {
                // Same pattern as IsFixed, but it matches the Manual composition state.
                return IsRecipe && GetListObject<ListRecipe>(MaterialId, true)
                    .CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
            }
        }
        #endregion

        #region IsBlocked

        [JsonIgnore]
        private bool IsBlocked
        {
            get
            {
                // Recipe rows look up ListRecipe and product rows look up ListProduct; both read
                // the BlockedRecipe flag. A lookup that returns null counts as not blocked.
                if (IsRecipe) return GetListObject<ListRecipe>(MaterialId, true)?.BlockedRecipe ?? false;
                if (IsProduct) return GetListObject<ListProduct>(MaterialId, true)?.BlockedRecipe ?? false;

                // Rows that are neither recipe nor product are never blocked.
                return false;
            }
        }

        #endregion

        #region Code

        [JsonIgnore]
        public string Code => (Material as IHasCode)?.Code;

        #endregion

        #region Description

        [JsonIgnore]
        public string Description
        {
            get
            {
                // Price rows get one of four translated labels. For example, absolute composition
                // on a concentrate total row gives Field_TotalPriceConcentrate, while relative
                // composition on an ordinary row gives Field_Price. The price check runs before
                // the optimization status check, so a row with both flags shows a price label.
                if (IsPriceRow == true)
                {
                    if (HasAbsoluteComposition == true)
                    {
                        if (IsConcentrateTotalRow == false) return BestmixToken.Field_TotalPrice.TokenTranslatedValue;

                        return BestmixToken.Field_TotalPriceConcentrate.TokenTranslatedValue;
                    }

                    if (IsConcentrateTotalRow == false) return BestmixToken.Field_Price.TokenTranslatedValue;

                    return BestmixToken.Field_PriceConcentrate.TokenTranslatedValue;
                }

                if (IsOptimizationStatusRow == true) return (string)BestmixToken.Field_OptimizationStatus;

                // Ordinary material rows fall through to MaterialDescription, which prefers the
                // overlay description.
                return MaterialDescription;
            }
        }

        #endregion

        #region ExtendedDescription

        [JsonIgnore]
        public string ExtendedDescription => (Material as IHasExtendedDescription)?.ExtendedDescriptionText;

        #endregion

        #region CustomerDescription

        /// <summary>
        /// Both the cast and the Customer property may be null, and either one yields null.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => (Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

        #endregion

        #region SiteDescription

        [JsonIgnore]
        public string SiteDescription => (Material as IHasSite)?.Site?.DescriptionOrNoDescription;

        #endregion

        #region Version

        [JsonIgnore]
        public int? Version => (Material as IHasVersion)?.DisplayVersion;

        #endregion

        #region Status

        [JsonIgnore]
        public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription ?? string.Empty;

        #endregion

        #region NrOfDecimals

        private int? _nrOfDecimals;

        public int? NrOfDecimals
        {
            get { return _nrOfDecimals; }
            set
            {
                if (EqualityComparer<int?>.Default.Equals(_nrOfDecimals, value)) return;

                _nrOfDecimals = value;
                NotifyOfPropertyChange(nameof(NrOfDecimals));
            }
        }

        #endregion

        #region ToggleDecoration

        private bool _toggleDecoration;

        public bool ToggleDecoration
        {
            get { return _toggleDecoration; }
            set
            {
                if (_toggleDecoration == value) return;

                _toggleDecoration = value;
                NotifyOfPropertyChange(nameof(ToggleDecoration));
            }
        }

        #endregion

        #region IsTopRow
        /// <summary>
        /// Computed, so both the IsPriceRow and IsOptimizationStatusRow setters notify it.
        /// </summary>
        public bool IsTopRow => IsPriceRow || IsOptimizationStatusRow;
        #endregion

        #region IsPriceRow

        private bool _isPriceRow;

        /// <summary>
        /// Gets or sets a value indicating whether this snapshot row is a price row.
        /// </summary>
        public bool IsPriceRow
        {
            get { return _isPriceRow; }
            set
            {
                if (_isPriceRow == value) return;

                _isPriceRow = value;
                // Description and IsTopRow both read this flag, so they are notified together with
                // it.
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsTopRow));
                NotifyOfPropertyChange(nameof(IsPriceRow));
            }
        }

        #endregion

        #region IsOptimizationStatusRow

        private bool _isOptimizationStatusRow;

        /// <summary>
        /// Gets or sets a value indicating whether this snapshot row is an optimization status row.
        /// </summary>
        public bool IsOptimizationStatusRow
        {
            get { return _isOptimizationStatusRow; }
            set
            {
                if (_isOptimizationStatusRow == value) return;

                _isOptimizationStatusRow = value;
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsTopRow));
                // DataType switches with this flag as well, in addition to Description and
                // IsTopRow.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(IsOptimizationStatusRow));
            }
        }

        #endregion

        #region DataType

        [JsonIgnore]
        public NorrorelDataType DataType => IsOptimizationStatusRow
            ? NorrorelDataType.Text
            : NorrorelDataType.Numeric;

        #endregion

        #region IsConcentrateTotalRow

        private bool _isConcentrateTotalRow;

        /// <summary>
        /// Gets or sets a value indicating whether this row is the concentrate total of all concentrate rows.
        /// </summary>
        public bool IsConcentrateTotalRow
        {
            get { return _isConcentrateTotalRow; }
            set
            {
                if (_isConcentrateTotalRow == value) return;

                _isConcentrateTotalRow = value;
                // Description reads this flag only inside the price-row branch.
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsConcentrateTotalRow));
            }
        }

        #endregion

        #region CompositionValues

        /// <summary>
        /// Starts as an empty list, so it is not null unless null is assigned. Equals on a List
        /// compares references, so assigning the same instance raises nothing. Adding or removing
        /// items inside the list raises no notification from this row.
        /// </summary>
        private List<SnapshotCompositionValue> _compositionValues = new List<SnapshotCompositionValue>();

        /// <summary>
        /// Gets the composition values.
        /// </summary>
        public List<SnapshotCompositionValue> CompositionValues
        {
            get { return _compositionValues; }
            set
            {
                if (Equals(_compositionValues, value)) return;

                _compositionValues = value;
                NotifyOfPropertyChange(nameof(CompositionValues));
            }
        }

        #endregion
        
        #region IngredientOverlayDescription

        private string _ingredientOverlayDescription;

        public string IngredientOverlayDescription
        {
            get { return _ingredientOverlayDescription; }
            set
            {
                // A non-blank overlay replaces the material's own description, so
                // MaterialDescription and Description are notified along with it.
                if (StringComparer.Ordinal.Equals(_ingredientOverlayDescription, value)) return;
                _ingredientOverlayDescription = value;
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
            }
        }

        #endregion

        #region MaterialDescription

        [JsonIgnore]
        public string MaterialDescription
        {
            get
            {
                // Null, empty or whitespace-only overlays are ignored, and the material's
                // DescriptionText is used instead.
                if (string.IsNullOrWhiteSpace(IngredientOverlayDescription) == false) return IngredientOverlayDescription;

                return (Material as IHasDescription)?.DescriptionText;
            }
        }

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves MaterialTypeName null, so Material and everything derived from it stay null until
        /// the type name and id are set.
        /// </summary>
        public SnapshotCompositionRow() { }

        /// <summary>
        /// Gets an instance of the <see cref="SnapshotCompositionRow"/> class.
        /// </summary>
        public SnapshotCompositionRow(string materialTypeName, int materialId, bool isConcentrate, bool isEnzyme,
            bool isActiveProduct)
        {
            // Each value goes through its setter and raises notifications. Derived values are
            // computed on read, so the order of these assignments does not affect what they
            // return.
            MaterialTypeName = materialTypeName;
            MaterialId = materialId;
            IsConcentrate = isConcentrate;
            IsEnzyme = isEnzyme;
            IsActiveProduct = isActiveProduct;
        }

        #endregion
    }
}
