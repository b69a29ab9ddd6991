/*
 * Describes one material used in a formula project and is stored as a blob value. Its identity is
 * the material id, the material type name, the concentrate flag and an optional dimension, and
 * these four fields make up its domain key. Most read-only properties (Material, Image, Customer,
 * descriptions, enzyme type) are worked out on each read from the list object found by type and
 * id. That is why the key setters raise change notices for all of them. Alongside the identity it
 * holds per-material price data: visual prices, price site and customer, a price dictionary and
 * removed prices, and an ingredient overlay description.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public sealed class FormulaProjectMaterial : BlobValue, IHasIngredientOverlayDescription, IHasMaterialPriceDecoration
    {
        /// <summary>
        /// Backing fields for the four domain-key parts. Change them only through the properties,
        /// so that every dependent property gets its change notice.
        /// </summary>
        private int id;
        private string materialTypeName;
        private bool isConcentrate;
        private int? dimensionId;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // With a dimension the key has four parts. Without one it is the three-part
                // material key, so a dimension-independent material has the same key as
                // CreateMaterialDomainKey returns.
                if (DimensionId.HasValue)
                    return OverwritableObject.CreateDomainKey(Id, MaterialTypeName, IsConcentrate, DimensionId);
                else
                    return this.CreateMaterialDomainKey();
            }
        }

        /// <summary>
        /// Leaves DimensionId out, so entries for the same material in different dimensions share
        /// this key.
        /// </summary>
        public string CreateMaterialDomainKey()
        {
            return OverwritableObject.CreateDomainKey(Id, MaterialTypeName, IsConcentrate);
        }

        /// <summary>
        /// True for a material that the main recipes of the dimension use (no dimension, or this
        /// one); a material only carried in from a future dimension does not take part.
        /// </summary>
        public bool IsContributingToCalculations(int dimensionId)
        {
            // Example: DimensionId 3 and FromFutureDimension false gives true for dimension 3 and
            // false for dimension 4. DimensionId null gives true for every dimension unless
            // FromFutureDimension is set.
            return !FromFutureDimension && (DimensionId == null || DimensionId == dimensionId);
        }

        /// <summary>
        /// Newtonsoft.Json can use this parameterless constructor and then fill the object through
        /// the JsonProperty setters.
        /// </summary>
        public FormulaProjectMaterial()
        {

        }

        public FormulaProjectMaterial(string materialTypeName, int id, bool isConcentrate, int? dimensionId)
        {
            // Values are assigned through the properties, so each setter's equality check and
            // notifications run. An id of 0 matches the default and raises nothing.
            MaterialTypeName = materialTypeName;
            Id = id;
            IsConcentrate = isConcentrate;
            DimensionId = dimensionId;
        }

        /// <summary>
        /// Takes both type name and id from the typed id. With no dimensionId the material is
        /// dimension-independent.
        /// </summary>
        public FormulaProjectMaterial(NorrorelTypedId materialTypedId, bool isConcentrate, int? dimensionId = null)
            : this(materialTypedId.DomainTypeName, materialTypedId.Id, isConcentrate, dimensionId)
        {
        }

        #region Properties
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                // Returning on an unchanged value keeps repeated assignments from flooding
                // listeners with notices.
                if (id == value)
                    return;
                id = value;
                // Everything here depends on the Material lookup by id. The type-only flags
                // (IsIngredient, IsRecipeBase, IsProduct) are not raised because the id does not
                // affect them.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
                NotifyOfPropertyChange(nameof(HasCustomer));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(MaterialDetailHeader));
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(IngredientId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("T")]
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get
            {
                return materialTypeName;
            }
            set
            {
                // Uses an ordinal comparison, so a change of letter case counts as a new type
                // name.
                if (string.Equals(materialTypeName, value, StringComparison.Ordinal))
                    return;
                materialTypeName = value;
                // A type change also changes the lookup type and the type-based flags, so this
                // list is longer than the one in the Id setter.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
                NotifyOfPropertyChange(nameof(HasCustomer));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(MaterialDetailHeader));
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(IsRecipeBase));
                NotifyOfPropertyChange(nameof(IsProduct));
                NotifyOfPropertyChange(nameof(IngredientId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Concentrate")]
        [JsonProperty("C")]
        public bool IsConcentrate
        {
            get
            {
                return isConcentrate;
            }
            set
            {
                if (isConcentrate == value)
                    return;
                isConcentrate = value;
                // The concentrate flag only feeds the domain key, so only DomainKey and the flag
                // itself are notified.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        [DomainKeyField(4)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Dimension")]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get
            {
                return dimensionId;
            }
            set
            {
                if (dimensionId == value)
                    return;
                dimensionId = value;
                // Going between null and a value switches DomainKey between its three-part and
                // four-part forms.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        private bool fromFutureDimension;
        /// <summary>
        /// Unlike the key fields this flag has no DatabaseField attribute. When set,
        /// IsContributingToCalculations is false for every dimension.
        /// </summary>
        [JsonProperty("FFD")]
        public bool FromFutureDimension
        {
            get
            {
                return fromFutureDimension;
            }
            set
            {
                if (fromFutureDimension == value)
                    return;
                fromFutureDimension = value;
                NotifyOfPropertyChange(nameof(FromFutureDimension));
            }
        }

        private List<int> formulas;
        [DatabaseField]
        [JsonProperty("F")]
        public List<int> Formulas
        {
            get
            {
                return formulas;
            }
            set
            {
                // List<int> does not override Equals, so this is reference equality. Assigning the
                // same list does nothing, and changes made inside the list raise no notice.
                if (Equals(formulas, value))
                    return;
                formulas = value;
                NotifyOfPropertyChange(nameof(Formulas));
            }
        }

        [JsonIgnore]
        public int SiteId { get { return IngredientPriceSiteId.GetValueOrDefault(-1); } }

        private bool hasFormulasForSiteFilter;
        [JsonProperty("HFFSF")]
        public bool HasFormulasForSiteFilter
        {
            get { return hasFormulasForSiteFilter; }
            set
            {
                if (hasFormulasForSiteFilter == value)
                    return;
                hasFormulasForSiteFilter = value;
                NotifyOfPropertyChange(nameof(HasFormulasForSiteFilter));
            }
        }

        private bool isPriceOverlay;
        [JsonProperty("IsPOvl")]
        public bool IsPriceOverlay
        {
            get
            {
                return isPriceOverlay;
            }
            set
            {
                if (isPriceOverlay == value)
                    return;
                isPriceOverlay = value;
                NotifyOfPropertyChange(nameof(IsPriceOverlay));
            }
        }

        private bool isPriceDefault;
        [JsonProperty("IsPDef")]
        public bool IsPriceDefault
        {
            get
            {
                return isPriceDefault;
            }
            set
            {
                if (isPriceDefault == value)
                    return;
                isPriceDefault = value;
                NotifyOfPropertyChange(nameof(IsPriceDefault));
            }
        }

        [JsonIgnore]
        public bool IsEnzyme
        {
            get
            {
                // Derived from EnzymeType, which is None for anything that is not an ingredient.
                return EnzymeType.IsEnzyme(EnzymeType);
            }
        }

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // Checks run in a fixed order and the first match wins. For example, a recipe that
                // is both blocked and fixed gets BlockedRecipe. If nothing matches, the material's
                // own image is used.
                if (IsEnzyme)
                    return BestmixImage.Enzyme;
                if (Material is ListRecipe listRecipe)
                {
                    if (listRecipe.BlockedRecipe)
                        return BestmixImage.BlockedRecipe;
                    if (listRecipe.IsFixedInc)
                        return BestmixImage.FixedRecipe;
                    if (listRecipe.IsManualInc)
                        return BestmixImage.RecipeManual;
                }
                else if (Material is ListProduct listProduct)
                {
                    if (listProduct.BlockedRecipe)
                        return BestmixImage.BlockedProduct;
                }

                return Material.Image;
            }
        }

        /// <summary>
        /// The three visual prices are nullable. Lifted == treats two nulls as equal, so setting
        /// null over null raises no notice.
        /// </summary>
        double? visualPrice;
        [JsonProperty("VP")]
        public double? VisualPrice
        {
            get
            {
                return visualPrice;
            }
            set
            {
                if (visualPrice == value)
                    return;
                visualPrice = value;
                NotifyOfPropertyChange(nameof(VisualPrice));
            }
        }

        double? visualPriceOnDM;
        [JsonProperty("VPDm")]
        public double? VisualPriceOnDM
        {
            get
            {
                return visualPriceOnDM;
            }
            set
            {
                if (visualPriceOnDM == value)
                    return;
                visualPriceOnDM = value;
                NotifyOfPropertyChange(nameof(VisualPriceOnDM));
            }
        }

        double? visualPriceOnPercentDM;
        [JsonProperty("VPPercDm")]
        public double? VisualPriceOnPercentDM
        {
            get
            {
                return visualPriceOnPercentDM;
            }
            set
            {
                if (visualPriceOnPercentDM == value)
                    return;
                visualPriceOnPercentDM = value;
                NotifyOfPropertyChange(nameof(VisualPriceOnPercentDM));
            }
        }

        private int? ingredientPriceSiteId;
        [JsonProperty("IngPSId")]
        public int? IngredientPriceSiteId
        {
            get
            {
                return ingredientPriceSiteId;
            }
            set
            {
                if (ingredientPriceSiteId == value)
                    return;
                ingredientPriceSiteId = value;
                // SiteId is computed from this field, so it is notified as well.
                NotifyOfPropertyChange(nameof(SiteId));
                NotifyOfPropertyChange(nameof(IngredientPriceSite));
                NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
            }
        }

        private int? ingredientPriceCustomerId;
        [JsonProperty("IngPCId")]
        public int? IngredientPriceCustomerId
        {
            get
            {
                return ingredientPriceCustomerId;
            }
            set
            {
                if (ingredientPriceCustomerId == value)
                    return;
                ingredientPriceCustomerId = value;
                NotifyOfPropertyChange(nameof(IngredientPriceCustomer));
                NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
            }
        }

        [JsonIgnore]
        public ListSite IngredientPriceSite { get { return GetListObject<ListSite>(IngredientPriceSiteId, true); } }

        [JsonIgnore]
        public ListCustomer IngredientPriceCustomer { get { return GetListObject<ListCustomer>(IngredientPriceCustomerId, true); } }

        /// <summary>
        /// The domain type is looked up by name on every read, so it follows MaterialTypeName
        /// directly.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType { get { return NorrorelDomainType.GetByName(MaterialTypeName); } }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId { get { return NorrorelTypedId.Create(MaterialTypeName, Id); } }

        [JsonIgnore]
        public bool IsIngredient { get { return DomainTypeHelper.IsIngredient(MaterialTypeName); } }

        [JsonIgnore]
        public bool IsRecipeBase { get { return DomainTypeHelper.IsRecipeBase(MaterialTypeName); } }

        [JsonIgnore]
        public bool IsProduct { get { return DomainTypeHelper.IsProduct(MaterialTypeName); } }

        /// <summary>
        /// The `as` cast gives null when the looked-up object is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material { get { return GetListObject(MaterialType, Id) as IMaterial; } }

        [JsonIgnore]
        public ListCustomer Customer
        {
            get
            {
                // Null when the material has no customer, through the null-conditional access.
                return (Material as IHasCustomer)?.Customer;
            }
        }

        [JsonIgnore]
        public int? CustomerId { get { return Customer?.Id; } }

        /// <summary>
        /// A null CustomerId makes the comparison false, so this is false when there is no customer
        /// and also when the id is 0 or below.
        /// </summary>
        [JsonIgnore]
        public bool HasCustomer { get { return CustomerId > 0; } }

        [JsonIgnore]
        public ListSite Site
        {
            get
            {
                // Site, Version and Status follow the same pattern: null when the material does
                // not implement the matching interface.
                return (Material as IHasSite)?.Site;
            }
        }

        [JsonIgnore]
        public int? Version
        {
            get
            {
                // Reports the material's DisplayVersion, not a stored version.
                return (Material as IHasVersion)?.DisplayVersion;
            }
        }

        [JsonIgnore]
        public ListStatus Status
        {
            get
            {
                return (Material as IHasStatus)?.Status;
            }
        }

        public override string DisplayValue
        {
            get
            {
                // Delegates entirely to the looked-up material.
                return Material.DisplayValue;
            }
        }

        [JsonIgnore]
        public int IngredientId
        {
            get
            {
                // int.MinValue marks a non-ingredient, so callers can compare ingredient ids
                // without a separate type check.
                if (MaterialTypeName != BestmixDomainType.Ingredient.Name)
                    return int.MinValue;
                return Id;
            }
        }

        string ingredientOverlayDescription;
        [JsonProperty("OvlDesc")]
        public string IngredientOverlayDescription
        {
            get
            {
                return ingredientOverlayDescription;
            }
            set
            {
                if (string.Equals(ingredientOverlayDescription, value, StringComparison.Ordinal))
                    return;
                ingredientOverlayDescription = value;
                // All descriptions built from the overlay are notified with it.
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(MaterialDetailHeader));
                NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
            }
        }

        [JsonIgnore]
        public string MaterialDescription { get { return GetMaterialDescription(MultiLanguageTextExtensions.GetCurrentDataLanguageId()); } }

        public string GetMaterialDescription(int languageId)
        {
            // The overlay text wins only for Ingredient materials and only when it is not blank.
            // Otherwise the material's description in the given language is used, and the result
            // is null when the material has no description.
            if (MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription))
                return IngredientOverlayDescription;
            return (Material as IHasDescription)?.Description?.GetText(languageId);
        }

        [JsonIgnore]
        public string MaterialDescriptionOrNoDescription
        {
            get
            {
                // Same precedence as GetMaterialDescription, but it falls back to the material's
                // DescriptionOrNoDescription instead of a text in a chosen language.
                if (MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription))
                    return IngredientOverlayDescription;
                return (Material as IHasDescription)?.DescriptionOrNoDescription;
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken MaterialDetailHeader
        {
            get
            {
                // Joins code and description. Example: code "A1" with description "Wheat" gives
                // "A1 - Wheat".
                return NorrorelTranslateToken.FromText((Material as IHasCode).Code + " - " + MaterialDescriptionOrNoDescription);
            }
        }

        [JsonIgnore]
        public EnzymeType EnzymeType
        {
            get
            {
                // The ingredient's own enzyme type is converted. Every other material type reports
                // None.
                if (IsIngredient)
                    return EnzymeType.EnzymeTypeFromBestmixEnzymeType((Material as ListIngredient).EnzymeType);
                return EnzymeType.None;
            }
        }

        /// <summary>
        /// Starts as an empty dictionary. The setter's check compares references, so adding or
        /// removing entries raises no notice.
        /// </summary>
        Dictionary<int, FormulaProjectMaterialPrice> prices = new Dictionary<int, FormulaProjectMaterialPrice>();
        public Dictionary<int, FormulaProjectMaterialPrice> Prices
        {
            get
            { return prices; }
            set
            {
                if (Equals(prices, value))
                    return;
                prices = value;
                NotifyOfPropertyChange(nameof(Prices));
            }
        }

        /// <summary>
        /// Kept apart from Prices and keyed two levels deep, with a nullable inner key. The same
        /// reference-only change rule applies.
        /// </summary>
        private Dictionary<int, Dictionary<int?, FormulaProjectMaterialPrice>> removedPrices = new Dictionary<int, Dictionary<int?, FormulaProjectMaterialPrice>>();
        public Dictionary<int, Dictionary<int?, FormulaProjectMaterialPrice>> RemovedPrices
        {
            get
            { return removedPrices; }
            set
            {
                if (Equals(removedPrices, value))
                    return;
                removedPrices = value;
                NotifyOfPropertyChange(nameof(RemovedPrices));
            }
        }

        /// <summary>
        /// Defaults to true, so prices stay read-only until a caller turns this off.
        /// </summary>
        private bool isPriceReadOnly = true;
        public bool IsPriceReadOnly
        {
            get
            { return isPriceReadOnly; }
            set
            {
                if (isPriceReadOnly == value)
                    return;
                isPriceReadOnly = value;
                NotifyOfPropertyChange(nameof(IsPriceReadOnly));
            }
        }

        /// <summary>
        /// Fixed values with no setters: no discount is ever applied here, and both dry-matter
        /// price views are always read-only.
        /// </summary>
        [JsonIgnore]
        public bool IsDiscountApplied { get { return false; } }

        [JsonIgnore]
        public bool IsPriceOnDryMatterReadOnly { get { return true; } }

        [JsonIgnore]
        public bool IsPriceOnPercentDryMatterReadOnly { get { return true; } }
        #endregion Properties
    }
}
