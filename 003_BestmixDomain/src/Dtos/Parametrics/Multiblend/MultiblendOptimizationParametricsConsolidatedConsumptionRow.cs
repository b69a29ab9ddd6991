/*
 * Holds one row of the multiblend consolidated-consumption grid: a material key (id plus domain
 * type name), a dimension and site, info-row flags and a list of per-column values. Display
 * properties such as Image, Code and the descriptions are derived on each read from the material
 * that GetListObject finds for MaterialType and MaterialId, so nothing derived is cached. Every
 * setter returns early on an unchanged value; otherwise it stores the field, raises change
 * notifications for each derived property that reads it, and announces itself last. Price and
 * steps rows count as info rows, which hide material text, codes and images. Every constructor
 * chains to the parameterless one marked for Newtonsoft.Json, so the value list is created before
 * any key is set.
 */
namespace Bestmix.Domain.Dtos.Parametrics.Multiblend
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics.CodeAnalysis;
    using Norrorel.Framework;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Bestmix.Domain;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;
    using Bestmix.Domain.ListObjects.Formulas;
    using Bestmix.Domain.TranslateTokens;
    using Newtonsoft.Json;

    /// <summary>
    /// Dto class for optimization_multi_blend_index_consolidated_consumptions_row
    /// </summary>
    public class MultiblendOptimizationParametricsConsolidatedConsumptionRow : OverwritableObjectWithListObjects, IHasIngredientOverlayDescription
    {
        /// <summary>
        /// Backing fields for the notifying properties; in this class each one is written only
        /// through its property's setter, so no change goes unannounced.
        /// </summary>
        private int _materialId;
        private string _materialTypeName;
        private int _dimensionId;
        private int _siteId;
        private NorrorelTypedId _materialTypedId;
        private int? _numberOfDecimals;
        private bool _toggleDecoration;
        private bool _isPriceRow;
        private bool _isStepsRow1;
        private bool _isStepsRow2;
        /// <summary>
        /// Set to an empty list by the parameterless constructor, which the other constructors
        /// chain to, so it is non-null after construction unless a null is later assigned.
        /// </summary>
        private List<MultiblendOptimizationParametricsValue> _consolidatedConsumptions;
        private string _ingredientOverlayDescription;

        /// <inheritdoc />
        [JsonConstructor]
        public MultiblendOptimizationParametricsConsolidatedConsumptionRow() =>
            ConsolidatedConsumptionValues = new();

        /// <inheritdoc cref="MultiblendOptimizationParametricsConsolidatedConsumptionRow()" />
        public MultiblendOptimizationParametricsConsolidatedConsumptionRow(NorrorelTypedId materialTypedId)
            : this(materialTypedId, 0, 0)
        {
        }

        /// <inheritdoc cref="MultiblendOptimizationParametricsConsolidatedConsumptionRow()" />
        public MultiblendOptimizationParametricsConsolidatedConsumptionRow(NorrorelTypedId materialTypedId, int dimensionId, int siteId)
            : this()
        {
            // The typed id is split into its numeric id and domain type name, the pair that drives
            // the Material lookup, and is also kept whole. The one-argument constructor passes 0
            // for both DimensionId and SiteId.
            MaterialId = materialTypedId.Id;
            MaterialTypeName = materialTypedId.DomainTypeName;
            MaterialTypedId = materialTypedId;
            DimensionId = dimensionId;
            SiteId = siteId;
        }

        /// <inheritdoc />
        [ProtectedField, DomainKeyField(1)]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                if (_materialId == value) return;
                _materialId = value;
                // Changing the id changes which list object is looked up, so every property that
                // reads Material is announced, as is IngredientId, which echoes the id.
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsActiveProduct));
                NotifyOfPropertyChange(nameof(IsFixed));
                NotifyOfPropertyChange(nameof(IsManual));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IngredientId));

                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        /// <inheritdoc cref="MaterialType" />
        [DomainKeyField(2), EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // The comparison is ordinal, so two names that differ only in letter case count as
                // a change and raise notifications.
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal)) return;
                _materialTypeName = value;
                // Besides the properties announced by the MaterialId setter, this also announces
                // MaterialType and the checks IsIngredient, IsRecipe and IsProduct, which read
                // only the type name.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsActiveProduct));
                NotifyOfPropertyChange(nameof(IsFixed));
                NotifyOfPropertyChange(nameof(IsManual));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(IngredientId));
                NotifyOfPropertyChange(nameof(IsRecipe));
                NotifyOfPropertyChange(nameof(IsProduct));

                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <inheritdoc />
        [ProtectedField, DomainKeyField(3)]
        public int DimensionId
        {
            get => _dimensionId;
            set
            {
                // No derived property here reads DimensionId or SiteId, so these setters announce
                // only their own names.
                if (_dimensionId == value) return;
                _dimensionId = value;
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        /// <inheritdoc />
        [ProtectedField, DomainKeyField(4)]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <inheritdoc />
        public NorrorelTypedId MaterialTypedId
        {
            get => _materialTypedId;
            set
            {
                // Compared with ==, which for NorrorelTypedId is reference equality unless the type
                // overloads it.
                if (_materialTypedId == value) return;
                _materialTypedId = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <inheritdoc />
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        /// <inheritdoc />
        [JsonIgnore]
        public bool IsEnzyme => IsIngredient
                && !IsInfoRow
                && EnzymeType.IsEnzyme(EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListIngredient)Material)!.EnzymeType));

        /// <inheritdoc />
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

        /// <inheritdoc />
        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        /// <inheritdoc />
        [JsonIgnore]
        public IMaterial? Material => MaterialTypeName is null
            ? default
            : GetListObject(MaterialType, MaterialId) as IMaterial;

        /// <inheritdoc />
        public int IngredientId => IsIngredient ? MaterialId : int.MinValue;

        /// <inheritdoc />
        public bool IsActiveProduct => (Material as ListProduct)?.ActiveVersion ?? false;

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelImage? Image => IsEnzyme
            ? BestmixImage.Enzyme
            : IsProduct
                ? IsActiveProduct ? BestmixImage.ActiveProduct : BestmixImage.Product
                : IsFixed
                    ? BestmixImage.FixedRecipe
                    : IsManual
                        ? BestmixImage.RecipeManual
                        : IsInfoRow
                            ? default
                            : (Material as IHasImage)?.Image;

        /// <summary>
        /// Used by Image; true only when the row is a recipe and its composition state name equals
        /// the Fixed state's name. Material is cast to ListRecipe only after IsRecipe has held.
        /// </summary>
        [JsonIgnore]
        private bool IsFixed => IsRecipe
            && ((ListRecipe)Material!).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;

        /// <summary>
        /// Same test for the Manual state. Image checks it after IsEnzyme, IsProduct and IsFixed,
        /// so a manual recipe gets its image only when none of those matched first.
        /// </summary>
        [JsonIgnore]
        private bool IsManual => IsRecipe
            && ((ListRecipe)Material!).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;

        /// <inheritdoc />
        [JsonIgnore]
        public string? Code => IsInfoRow ? default : (Material as IHasCode)?.Code;

        /// <inheritdoc />
        [JsonIgnore]
        public string? Description => IsPriceRow
            ? BestmixToken.Field_TotalPrice.TokenTranslatedValue
            : IsStepsRow
                ? BestmixToken.UiLabel_ReplacePriceValue.WithParams(MaterialDescription)
                : MaterialDescription;

        /// <inheritdoc />
        [JsonIgnore]
        public string? ExtendedDescription => IsInfoRow ? default : (Material as IHasExtendedDescription)?.ExtendedDescriptionText;

        /// <inheritdoc />
        [JsonIgnore]
        public string? CustomerDescription => IsInfoRow ? default : (Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

        /// <inheritdoc />
        public int? NrOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value) return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NrOfDecimals));
            }
        }

        /// <inheritdoc />
        public bool ToggleDecoration
        {
            get => _toggleDecoration;
            set
            {
                if (_toggleDecoration == value) return;
                _toggleDecoration = value;
                NotifyOfPropertyChange(nameof(ToggleDecoration));
            }
        }

        /// <summary>
        /// A price row is an info row: Description becomes the translated total-price label, and
        /// Code, Image, ExtendedDescription and CustomerDescription give no material value, so
        /// every one of them is announced when the flag changes.
        /// </summary>
        public bool IsPriceRow
        {
            get => _isPriceRow;
            set
            {
                if (_isPriceRow == value) return;
                _isPriceRow = value;
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsInfoRow));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(IsPriceRow));
            }
        }

        /// <summary>
        /// Either steps flag alone makes the row a steps row, whose Description wraps
        /// MaterialDescription in the replace-price label; the announcements match the price
        /// flag's, plus IsStepsRow.
        /// </summary>
        public bool IsStepsRow1
        {
            get => _isStepsRow1;
            set
            {
                if (_isStepsRow1 == value) return;
                _isStepsRow1 = value;
                // IsStepsRow is announced before the properties that read it, namely Description
                // and IsInfoRow.
                NotifyOfPropertyChange(nameof(IsStepsRow));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsInfoRow));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(IsStepsRow1));
            }
        }

        /// <summary>
        /// Mirrors IsStepsRow1. With both flags set, clearing one leaves IsStepsRow true, but the
        /// derived properties are still announced.
        /// </summary>
        public bool IsStepsRow2
        {
            get => _isStepsRow2;
            set
            {
                if (_isStepsRow2 == value) return;
                _isStepsRow2 = value;
                NotifyOfPropertyChange(nameof(IsStepsRow));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsInfoRow));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(IsStepsRow2));
            }
        }

        /// <summary>
        /// Example: IsStepsRow1 false and IsStepsRow2 true gives true; both false gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsStepsRow => IsStepsRow1 || IsStepsRow2;

        /// <summary>
        /// A row with IsPriceRow true is an info row whatever the steps flags say. Description
        /// tests IsPriceRow first, so a row that is both price and steps shows the total-price
        /// label.
        /// </summary>
        [JsonIgnore]
        public bool IsInfoRow => IsPriceRow || IsStepsRow;

        public List<MultiblendOptimizationParametricsValue> ConsolidatedConsumptionValues
        {
            get => _consolidatedConsumptions;
            set
            {
                // Equals on two lists compares references, so assigning a new list with the same
                // items still replaces the field and notifies, while adding to or removing from
                // the current list raises nothing here.
                if (Equals(_consolidatedConsumptions, value)) return;
                _consolidatedConsumptions = value;
                NotifyOfPropertyChange(nameof(ConsolidatedConsumptionValues));
            }
        }

        /// <summary>
        /// Text that, when it is not blank, replaces the material's own description in
        /// MaterialDescription and, through it, in Description.
        /// </summary>
        public string? IngredientOverlayDescription
        {
            get => _ingredientOverlayDescription;
            set
            {
                if (string.Equals(_ingredientOverlayDescription, value, StringComparison.Ordinal)) return;
                _ingredientOverlayDescription = value;
                // MaterialDescription reads the overlay and Description reads MaterialDescription,
                // so both are announced before the overlay itself.
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
            }
        }

        /// <summary>
        /// The overlay wins unless it is null, empty or whitespace. An overlay of "X" gives "X"
        /// whatever the material is, while an overlay of "  " falls back to the material's
        /// DescriptionText, or null when no material with a description is found.
        /// </summary>
        [JsonIgnore]
        public string? MaterialDescription => string.IsNullOrWhiteSpace(IngredientOverlayDescription)
            ? (Material as IHasDescription)?.DescriptionText
            : IngredientOverlayDescription;
    }
}
