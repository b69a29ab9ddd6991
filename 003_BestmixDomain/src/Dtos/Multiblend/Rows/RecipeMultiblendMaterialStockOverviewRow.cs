/*
 * Builds one bindable row for a stock overview: a single material at a site and stock type, with
 * its identity, localized descriptions, price data, stock figures and constraint bounds. A
 * constructor fills the material part, either from a formula project material (formula ids and
 * price data included) or from a product-only material (empty formula set and special row
 * colours). Callers then chain SetMaterialStock and SetMaterialStockConstraint to add stock and
 * constraint values, and can later call UpdateMaterialStockConstraint to refresh only Use, minimum
 * and maximum. Every setter returns early on an unchanged value and otherwise notifies the
 * computed properties that read it, such as DomainKey, Image, AutomationId and the consumption
 * flags, so bound views stay in step.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using System.ComponentModel;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Row state lives in private backing fields behind notifying properties. The computed members
    /// marked JsonIgnore are rebuilt from the stored names and numbers, so only the stored values
    /// need to round-trip through JSON.
    /// </summary>
    public class RecipeMultiblendMaterialStockOverviewRow
        : OverwritableObjectWithListObjects
        , IHasDomainKey
        , IMultiblendMaterialRowWithPriceData
        , IHasMultiblendMaterialPriceDecoration
        , IHasSiteId
        , INorrorelErrorInfo
        , IDataErrorInfo
        , IHasCustomRowColor
        , IHasAutomationId
    {
        /// <summary>
        /// Threshold below which an absolute quantity counts as zero. For example, a consumption of
        /// 5e-7 makes WithConsumption false and Rejected true, while 2e-6 does the opposite.
        /// </summary>
        private const double _tol = 1e-06;

        private int id;
        private string materialTypeName;
        private int siteId;
        private string site;
        private double? visualStock;
        private string stockTypeName;
        private int? dimensionId;
        private bool hasFormulasForSiteFilter;
        private bool productOnlyMaterial;
        /// <summary>
        /// Ids taken from the source material's Formulas; duplicates collapse because this is a
        /// set, and a product-only row gets an empty set.
        /// </summary>
        private HashSet<int> usedInMainFormulas;
        private double? visualPrice;
        private bool isPriceOverlay;
        private bool isPriceDefault;
        private bool isPriceReadOnly;
        private int? ingredientPriceSiteId;
        private int? ingredientPriceCustomerId;
        private string ingredientPriceSite;
        private string ingredientPriceCustomer;
        private string code;
        private string description;
        private string extendedDescription;
        private string materialSite;
        private string materialCustomer;
        private string materialStatus;
        private int? materialVersion;
        private string materialArticleCode;
        private string materialArticleDescription;
        private bool isIngredient;
        private bool isRecipe;
        private bool isRecipeBase;
        private bool isProduct;
        private bool activeVersion;
        private string priceBaseName;
        private bool isFixedRecipe;
        private bool isManualRecipe;
        /// <summary>
        /// May stay null; the EnzymeTypeName getter then reports "Unknown" rather than null.
        /// </summary>
        private string enzymeTypeName;
        private string materialDomainKey;
        private double? visualConsumption;
        private double? visualProduction;
        private double? visualPreviousSolutionConsumption;
        private bool use;
        private double? visualMinimum;
        private double? visualMaximum;
        private double? visualCostPerUnit;
        private double? visualFrom;
        private double? visualTill;
        private double? visualLowerPrice;
        private double? visualUpperPrice;
        private string error;
        /// <summary>
        /// Colours are kept as names, which serialize as plain strings; RowColor and
        /// AlternateRowColor resolve them by name on each read.
        /// </summary>
        private string rowColorName;
        private string alternateRowColorName;

        /// <summary>
        /// Used for deserialization. Every field keeps its default, so UsedInMainFormulas stays
        /// null and SiteId stays 0 unless the JSON supplies them.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialStockOverviewRow() : base()
        {
        }

        /// <summary>
        /// Builds a row for a material that appears in formulas. Identity and stock-type key parts
        /// are set first, then SetFormulaProjectMaterial copies formula ids, price data and
        /// material details.
        /// </summary>
        public RecipeMultiblendMaterialStockOverviewRow(
            FormulaProjectMaterial projectMaterial,
            BestmixStockSubType stockType,
            int? dimensionId,
            int? dataLanguageId)
        {
            Id = projectMaterial.Id;
            MaterialTypeName = projectMaterial.MaterialTypeName;
            // Only the stock type's name is stored; it becomes the fourth domain-key part.
            StockTypeName = stockType.Name;
            DimensionId = dimensionId;

            // SiteId is not set here. It stays 0 until SetMaterialStockConstraint supplies it, so
            // any DomainKey read before that uses site 0.
            SetFormulaProjectMaterial(projectMaterial, dataLanguageId);
        }

        /// <summary>
        /// Builds a row for a product material that is not part of any formula. It carries no price
        /// data and is marked through ProductOnlyMaterial and its own row colours.
        /// </summary>
        public RecipeMultiblendMaterialStockOverviewRow(
            IMaterial productMaterial,
            BestmixStockSubType stockType,
            int? dimensionId,
            int? dataLanguageId)
        {
            Id = productMaterial.Id;
            MaterialTypeName = productMaterial.MaterialTypeName;
            StockTypeName = stockType.Name;
            DimensionId = dimensionId;

            // As with the other constructor, SiteId is left at 0 until a constraint is applied.
            SetProductOnlyMaterial(productMaterial, dataLanguageId);
        }

        /// <summary>
        /// The key is built from the DomainKeyField parts in order. A dimension adds a fifth part,
        /// so the same material, site and stock type with and without a dimension give different
        /// keys. For example, Id 12, site 3 and no dimension pass four values; adding dimension 7
        /// passes five.
        /// </summary>
        [JsonIgnore]
        public string DomainKey
        {
            get
            {
                if (DimensionId != null)
                {
                    return CreateDomainKey(this.Id, this.MaterialTypeName, SiteId, StockTypeName, DimensionId);
                }
                return CreateDomainKey(this.Id, this.MaterialTypeName, SiteId, StockTypeName);
            }
        }

        [DomainKeyField(1), ProtectedField]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                // The equality check suppresses redundant notifications when a binding writes back
                // the same value.
                if (id == value)
                {
                    return;
                }

                id = value;
                // DomainKey and MaterialTypedId both read Id, so they are notified before the
                // property itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange();
            }
        }
        #region Material

        [RequiredField, DomainKeyField(2), ProtectedField]
        public string MaterialTypeName
        {
            get
            {
                return materialTypeName;
            }
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // clearing an already-null value raises nothing.
                if (string.Equals(materialTypeName, value))
                {
                    return;
                }

                materialTypeName = value;
                // Type name feeds the key, the resolved domain type, the fallback image, the typed
                // id and the automation id; each is notified so bound views recompute them.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolved from the name on every read, with no cached copy that could drift from
        /// MaterialTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Pairs the type name with Id; ToString uses this as its first half.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        [RequiredField, DomainKeyField(3), ProtectedField]
        public int SiteId
        {
            get
            {
                return siteId;
            }
            set
            {
                if (siteId == value)
                {
                    return;
                }

                // The key includes the site, so DomainKey is notified as well.
                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display text of the constraint's site. SetMaterialStockConstraint fills it, and it is
        /// null when that site is missing.
        /// </summary>
        public string Site
        {
            get
            {
                return site;
            }
            set
            {
                if (string.Equals(site, value))
                {
                    return;
                }

                site = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Returns the row so creation and stock filling can be chained in one expression.
        /// </summary>
        public RecipeMultiblendMaterialStockOverviewRow SetMaterialStock(double? visualStock)
        {
            VisualStock = visualStock;
            return this;
        }


        public double? VisualStock
        {
            get
            {
                return visualStock;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares the values when both are
                // present, so null-to-null writes raise nothing.
                if (Nullable.Equals(visualStock, value))
                {
                    return;
                }

                visualStock = value;
                NotifyOfPropertyChange();
            }
        }
        #endregion

        #region Stock

        [DomainKeyField(4)]
        public string StockTypeName
        {
            get
            {
                return stockTypeName;
            }
            set
            {
                if (string.Equals(stockTypeName, value))
                {
                    return;
                }

                stockTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }


        /// <summary>
        /// Serialized under the short name "Dim". A null dimension selects the four-part domain
        /// key.
        /// </summary>
        [DomainKeyField(5), ProtectedField, JsonProperty("Dim")]
        public int? DimensionId
        {
            get
            {
                return dimensionId;
            }
            set
            {
                if (Nullable.Equals(dimensionId, value))
                {
                    return;
                }

                dimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain stored flag; nothing in this class sets it, so callers decide its value.
        /// </summary>
        public bool HasFormulasForSiteFilter
        {
            get
            {
                return hasFormulasForSiteFilter;
            }
            set
            {
                if (hasFormulasForSiteFilter == value)
                {
                    return;
                }

                hasFormulasForSiteFilter = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// True only for rows built from a product material; SetFormulaProjectMaterial resets it to
        /// false.
        /// </summary>
        public bool ProductOnlyMaterial
        {
            get
            {
                return productOnlyMaterial;
            }
            set
            {
                if (productOnlyMaterial == value)
                {
                    return;
                }

                productOnlyMaterial = value;
                NotifyOfPropertyChange();
            }
        }
        #endregion

        #region SetFormulaProjectMaterial, SetProductOnlyMaterial

        /// <summary>
        /// Order matters here: SetMaterial must run before the recipe flags, because IsFixedRecipe
        /// and IsManualRecipe read IsRecipe, which SetMaterial computes.
        /// </summary>
        private void SetFormulaProjectMaterial(
            FormulaProjectMaterial projectMaterial,
            int? dataLanguageId)
        {
            // Copies the ids into a new set, so later changes to the source collection do not
            // reach this row.
            UsedInMainFormulas = new HashSet<int>(projectMaterial.Formulas);
            SetPriceData(projectMaterial);
            SetMaterial(projectMaterial.Material, dataLanguageId);

            // Uses the project material's own description rather than the material's, localized
            // when a data language is given.
            Description = dataLanguageId.HasValue ? projectMaterial.GetMaterialDescription(dataLanguageId.Value) : projectMaterial.MaterialDescription;
            // The cast is reached only when IsRecipe is true, thanks to short-circuit evaluation.
            // A recipe-typed material that is not a ListRecipe would throw here. The flag is set
            // by comparing composition-state names.
            IsFixedRecipe = IsRecipe && ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
            IsManualRecipe = IsRecipe && ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
            // Copies the enzyme type's name; EnzymeType and IsEnzyme are derived back from that
            // name.
            EnzymeTypeName = projectMaterial.EnzymeType.Name;
            ProductOnlyMaterial = false;
        }

        /// <summary>
        /// SetPriceData is not called, so all price fields keep their defaults (null or false) on
        /// these rows.
        /// </summary>
        private void SetProductOnlyMaterial(
           IMaterial productMaterial,
            int? dataLanguageId)
        {
            UsedInMainFormulas = new HashSet<int>();
            SetMaterial(productMaterial, dataLanguageId);

            Description = dataLanguageId.HasValue ? productMaterial.Description.GetText(dataLanguageId.Value) : productMaterial.DescriptionText;
            IsFixedRecipe = false;
            IsManualRecipe = false;

            // Only ingredients carry an enzyme type, converted from the ingredient's own type;
            // every other product material gets the None type. This depends on SetMaterial having
            // already set IsIngredient.
            EnzymeTypeName = IsIngredient ? EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListIngredient)productMaterial).EnzymeType).Name : EnzymeType.None.Name;
            ProductOnlyMaterial = true;

            // Setting the colours notifies through RowColorName and AlternateRowColorName, which
            // store the colour names.
            RowColor = BestmixColor.ProductOnlyMaterial;
            AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
        }
        #endregion


        public HashSet<int> UsedInMainFormulas
        {
            get
            {
                return usedInMainFormulas;
            }
            set
            {
                // HashSet does not override Equals, so this is a reference check: a new set with
                // the same ids still counts as a change and notifies.
                if (Equals(usedInMainFormulas, value))
                {
                    return;
                }

                usedInMainFormulas = value;
                NotifyOfPropertyChange();
            }
        }

        #region Price

        /// <summary>
        /// Public so price data can be refreshed on an existing row. A missing price site or
        /// customer leaves the matching description null while the id fields are still copied.
        /// </summary>
        public void SetPriceData(FormulaProjectMaterial projectMaterial)
        {
            VisualPrice = projectMaterial.VisualPrice;
            IsPriceOverlay = projectMaterial.IsPriceOverlay;
            IsPriceDefault = projectMaterial.IsPriceDefault;
            IsPriceReadOnly = projectMaterial.IsPriceReadOnly;
            IngredientPriceSiteId = projectMaterial.IngredientPriceSiteId;
            IngredientPriceCustomerId = projectMaterial.IngredientPriceCustomerId;
            // DescriptionOrNoDescription is used here, so these texts are never localized through
            // a data language.
            IngredientPriceSite = projectMaterial.IngredientPriceSite?.DescriptionOrNoDescription;
            IngredientPriceCustomer = projectMaterial.IngredientPriceCustomer?.DescriptionOrNoDescription;
        }


        public double? VisualPrice
        {
            get
            {
                return visualPrice;
            }
            set
            {
                if (Nullable.Equals(visualPrice, value))
                {
                    return;
                }

                visualPrice = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsPriceOverlay
        {
            get
            {
                return isPriceOverlay;
            }
            set
            {
                if (isPriceOverlay == value)
                {
                    return;
                }

                isPriceOverlay = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsPriceDefault
        {
            get
            {
                return isPriceDefault;
            }
            set
            {
                if (isPriceDefault == value)
                {
                    return;
                }

                isPriceDefault = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsPriceReadOnly
        {
            get
            {
                return isPriceReadOnly;
            }
            set
            {
                if (isPriceReadOnly == value)
                {
                    return;
                }

                isPriceReadOnly = value;
                NotifyOfPropertyChange();
            }
        }

        public int? IngredientPriceSiteId
        {
            get
            {
                return ingredientPriceSiteId;
            }
            set
            {
                if (Nullable.Equals(ingredientPriceSiteId, value))
                {
                    return;
                }

                ingredientPriceSiteId = value;
                NotifyOfPropertyChange();
            }
        }

        public int? IngredientPriceCustomerId
        {
            get
            {
                return ingredientPriceCustomerId;
            }
            set
            {
                if (Nullable.Equals(ingredientPriceCustomerId, value))
                {
                    return;
                }

                ingredientPriceCustomerId = value;
                NotifyOfPropertyChange();
            }
        }

        public string IngredientPriceSite
        {
            get
            {
                return ingredientPriceSite;
            }
            set
            {
                if (string.Equals(ingredientPriceSite, value))
                {
                    return;
                }

                ingredientPriceSite = value;
                NotifyOfPropertyChange();
            }
        }

        public string IngredientPriceCustomer
        {
            get
            {
                return ingredientPriceCustomer;
            }
            set
            {
                if (string.Equals(ingredientPriceCustomer, value))
                {
                    return;
                }

                ingredientPriceCustomer = value;
                NotifyOfPropertyChange();
            }
        }
        #endregion

        #region Material

        /// <summary>
        /// Fills the material columns. Each optional detail (site, customer, version, status,
        /// article) is read only when the material implements the matching interface; otherwise it
        /// becomes null. A data language selects localized text, and without one the default text
        /// is used.
        /// </summary>
        private void SetMaterial(
           IMaterial material,
           int? dataLanguageId)
        {
            Code = material.Code;
            ExtendedDescription = dataLanguageId.HasValue ? material.ExtendedDescription.GetText(dataLanguageId.Value) : material.ExtendedDescriptionText;

            // Localized site and customer texts come from Description.GetText, while the
            // unlocalized path uses DescriptionOrNoDescription, so the two paths can differ for a
            // missing description.
            MaterialSite = dataLanguageId.HasValue ? (material as IHasSite)?.Site?.Description.GetText(dataLanguageId.Value) : (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            MaterialCustomer = dataLanguageId.HasValue ? (material as IHasCustomer)?.Customer?.Description.GetText(dataLanguageId.Value) : (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            MaterialVersion = (material as IHasVersion)?.DisplayVersion;
            MaterialStatus = dataLanguageId.HasValue ? (material as IHasStatus)?.Status?.Description.GetText(dataLanguageId.Value) : (material as IHasStatus)?.Status?.DescriptionOrNoDescription;

            // Article fields are assigned only for IHasArticle materials. Otherwise they keep
            // their current values, which are null on a freshly built row.
            if (material is IHasArticle hasArticle)
            {
                MaterialArticleCode = hasArticle.Article?.Code;
                MaterialArticleDescription = dataLanguageId.HasValue ? hasArticle.Article?.Description.GetText(dataLanguageId.Value) : hasArticle.Article?.DescriptionText;
            }

            // Each flag comes from the material's type name. The later casts rely on these flags
            // matching the runtime type.
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
            IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
            // ActiveVersion can only be true for products; the cast runs only after IsProduct is
            // known to be true.
            ActiveVersion = IsProduct && ((ListProduct)material).ActiveVersion;
            // Price base applies to ingredients only and is null for every other type.
            PriceBaseName = IsIngredient ? ((ListIngredient)material).PriceBaseName : null;
            // Null when the material has no domain key; AutomationId reads this value.
            MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;
        }

        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                if (string.Equals(code, value))
                {
                    return;
                }

                code = value;
                NotifyOfPropertyChange();
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }

                description = value;
                NotifyOfPropertyChange();
            }
        }

        public string ExtendedDescription
        {
            get
            {
                return extendedDescription;
            }
            set
            {
                if (string.Equals(extendedDescription, value))
                {
                    return;
                }

                extendedDescription = value;
                NotifyOfPropertyChange();
            }
        }

        public string MaterialSite
        {
            get
            {
                return materialSite;
            }
            set
            {
                if (string.Equals(materialSite, value))
                {
                    return;
                }

                materialSite = value;
                NotifyOfPropertyChange();
            }
        }

        public string MaterialCustomer
        {
            get
            {
                return materialCustomer;
            }
            set
            {
                if (string.Equals(materialCustomer, value))
                {
                    return;
                }

                materialCustomer = value;
                NotifyOfPropertyChange();
            }
        }

        public string MaterialStatus
        {
            get
            {
                return materialStatus;
            }
            set
            {
                if (string.Equals(materialStatus, value))
                {
                    return;
                }

                materialStatus = value;
                NotifyOfPropertyChange();
            }
        }

        public int? MaterialVersion
        {
            get
            {
                return materialVersion;
            }
            set
            {
                if (Nullable.Equals(materialVersion, value))
                {
                    return;
                }

                materialVersion = value;
                NotifyOfPropertyChange();
            }
        }

        public string MaterialArticleCode
        {
            get
            {
                return materialArticleCode;
            }
            set
            {
                if (string.Equals(materialArticleCode, value))
                {
                    return;
                }

                materialArticleCode = value;
                NotifyOfPropertyChange();
            }
        }

        public string MaterialArticleDescription
        {
            get
            {
                return materialArticleDescription;
            }
            set
            {
                if (string.Equals(materialArticleDescription, value))
                {
                    return;
                }

                materialArticleDescription = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsIngredient
        {
            get
            {
                return isIngredient;
            }
            set
            {
                if (isIngredient == value)
                {
                    return;
                }

                isIngredient = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsRecipe
        {
            get
            {
                return isRecipe;
            }
            set
            {
                if (isRecipe == value)
                {
                    return;
                }

                isRecipe = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsRecipeBase
        {
            get
            {
                return isRecipeBase;
            }
            set
            {
                if (isRecipeBase == value)
                {
                    return;
                }

                isRecipeBase = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsProduct
        {
            get
            {
                return isProduct;
            }
            set
            {
                if (isProduct == value)
                {
                    return;
                }

                isProduct = value;
                // Image reads IsProduct, so it is notified along with the property.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }

        public bool ActiveVersion
        {
            get
            {
                return activeVersion;
            }
            set
            {
                if (activeVersion == value)
                {
                    return;
                }

                activeVersion = value;
                // ActiveVersion decides between the active and plain product images.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }

        public string PriceBaseName
        {
            get
            {
                return priceBaseName;
            }
            set
            {
                if (string.Equals(priceBaseName, value))
                {
                    return;
                }

                priceBaseName = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsFixedRecipe
        {
            get
            {
                return isFixedRecipe;
            }
            set
            {
                if (isFixedRecipe == value)
                {
                    return;
                }

                isFixedRecipe = value;
                // A fixed recipe has its own image, so Image is notified.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }

        public bool IsManualRecipe
        {
            get
            {
                return isManualRecipe;
            }
            set
            {
                if (isManualRecipe == value)
                {
                    return;
                }

                isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }

        public string EnzymeTypeName
        {
            get
            {
                // Null is reported as "Unknown", so EnzymeType resolves that name instead of
                // receiving null.
                return enzymeTypeName ?? "Unknown";
            }
            set
            {
                if (string.Equals(enzymeTypeName, value))
                {
                    return;
                }

                enzymeTypeName = value;
                // EnzymeType, IsEnzyme and Image all derive from this name and are notified
                // together.
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);

        /// <summary>
        /// Evaluated on each read through the resolved enzyme type.
        /// </summary>
        [JsonIgnore]
        public bool IsEnzyme => EnzymeType.IsEnzyme(EnzymeType);

        public string MaterialDomainKey
        {
            get
            {
                return materialDomainKey;
            }
            set
            {
                if (string.Equals(materialDomainKey, value))
                {
                    return;
                }

                materialDomainKey = value;
                // AutomationId is built from this key, so it is notified.
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Checks run in a fixed priority and the first match wins: enzyme, active product,
        /// product, fixed recipe, manual recipe, and otherwise the material type's image. For
        /// example, an active product that is also an enzyme shows the enzyme image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (IsEnzyme)
                {
                    return BestmixImage.Enzyme;
                }

                if (ActiveVersion)
                {
                    return BestmixImage.ActiveProduct;
                }

                if (IsProduct)
                {
                    return BestmixImage.Product;
                }

                if (IsFixedRecipe)
                {
                    return BestmixImage.FixedRecipe;
                }

                if (IsManualRecipe)
                {
                    return BestmixImage.RecipeManual;
                }

                // Fallback for ingredients, recipe bases and plain recipes, using the image of the
                // resolved domain type.
                return MaterialType.Image;
            }
        }
        #endregion

        #region Constraint

        /// <summary>
        /// Copies every stock and constraint figure, including the site, onto the row. A null
        /// constraint leaves the row unchanged but still returns it, so a chained call continues.
        /// </summary>
        public RecipeMultiblendMaterialStockOverviewRow SetMaterialStockConstraint(FormulaProjectMaterialStockConstraint materialConstraint)
        {
            if (materialConstraint != null)
            {
                VisualConsumption = materialConstraint.VisualConsumption;
                // The source's product-consumption value feeds VisualProduction, which drives
                // WithProductConsumption and RejectedProduct.
                VisualProduction = materialConstraint.VisualProductConsumption;
                VisualPreviousSolutionConsumption = materialConstraint.VisualPreviousSolutionConsumption;

                Use = materialConstraint.Use;
                // This is the only place that sets SiteId, so the domain key gains its site part
                // from here.
                SiteId = materialConstraint.SiteId;
                Site = materialConstraint.Site?.DescriptionOrNoDescription;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
                // Cost fields map across by name: cost unit to VisualCostPerUnit, and cost
                // from/till to VisualFrom and VisualTill.
                VisualCostPerUnit = materialConstraint.VisualCostUnit;
                VisualFrom = materialConstraint.VisualCostFrom;
                VisualTill = materialConstraint.VisualCostTill;
                VisualLowerPrice = materialConstraint.VisualLowerPrice;
                VisualUpperPrice = materialConstraint.VisualUpperPrice;
            }

            return this;
        }

        /// <summary>
        /// Partial refresh: only Use and the two bounds change. Consumption, production, site and
        /// cost values keep what SetMaterialStockConstraint last set, and a null constraint changes
        /// nothing.
        /// </summary>
        public void UpdateMaterialStockConstraint(FormulaProjectMaterialStockConstraint materialConstraint)
        {
            if (materialConstraint != null)
            {
                Use = materialConstraint.Use;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
            }
        }

        public double? VisualConsumption
        {
            get
            {
                return visualConsumption;
            }
            set
            {
                if (Nullable.Equals(visualConsumption, value))
                {
                    return;
                }

                visualConsumption = value;
                // VisualConsumptionDiff, WithConsumption and Rejected all read this value and are
                // notified together.
                NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
                NotifyOfPropertyChange(nameof(WithConsumption));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange();
            }
        }

        public double? VisualProduction
        {
            get
            {
                return visualProduction;
            }
            set
            {
                if (Nullable.Equals(visualProduction, value))
                {
                    return;
                }

                visualProduction = value;
                // Both product-consumption flags derive from this value.
                NotifyOfPropertyChange(nameof(WithProductConsumption));
                NotifyOfPropertyChange(nameof(RejectedProduct));
                NotifyOfPropertyChange();
            }
        }

        public double? VisualPreviousSolutionConsumption
        {
            get
            {
                return visualPreviousSolutionConsumption;
            }
            set
            {
                if (Nullable.Equals(visualPreviousSolutionConsumption, value))
                {
                    return;
                }

                visualPreviousSolutionConsumption = value;
                // Only the difference depends on the previous solution's value, so it is the only
                // dependent notified.
                NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Difference from the previous solution to the current one: previous minus current. For
        /// example, previous 10 and current 7.5 give 2.5, and previous 4 and current 6 give -2. The
        /// result is null if either value is missing.
        /// </summary>
        [JsonIgnore]
        public double? VisualConsumptionDiff
        {
            get
            {
                var previous = VisualPreviousSolutionConsumption;
                var current = VisualConsumption;
                if (previous == null || current == null)
                {
                    return null;
                }

                return previous.Value - current.Value;
            }
        }

        public bool Use
        {
            get
            {
                return use;
            }
            set
            {
                if (use == value)
                {
                    return;
                }

                use = value;
                NotifyOfPropertyChange();
            }
        }

        public double? VisualMinimum
        {
            get
            {
                return visualMinimum;
            }
            set
            {
                if (Nullable.Equals(visualMinimum, value))
                {
                    return;
                }

                visualMinimum = value;
                // HasConstraint reads both bounds, so each bound's setter notifies it.
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange();
            }
        }

        public double? VisualMaximum
        {
            get
            {
                return visualMaximum;
            }
            set
            {
                if (Nullable.Equals(visualMaximum, value))
                {
                    return;
                }

                visualMaximum = value;
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange();
            }
        }

        public double? VisualCostPerUnit
        {
            get
            {
                return visualCostPerUnit;
            }
            set
            {
                if (Nullable.Equals(visualCostPerUnit, value))
                {
                    return;
                }

                visualCostPerUnit = value;
                NotifyOfPropertyChange();
            }
        }

        public double? VisualFrom
        {
            get
            {
                return visualFrom;
            }
            set
            {
                if (Nullable.Equals(visualFrom, value))
                {
                    return;
                }

                visualFrom = value;
                NotifyOfPropertyChange();
            }
        }

        public double? VisualTill
        {
            get
            {
                return visualTill;
            }
            set
            {
                if (Nullable.Equals(visualTill, value))
                {
                    return;
                }

                visualTill = value;
                NotifyOfPropertyChange();
            }
        }

        public double? VisualLowerPrice
        {
            get
            {
                return visualLowerPrice;
            }
            set
            {
                if (Nullable.Equals(visualLowerPrice, value))
                {
                    return;
                }

                visualLowerPrice = value;
                NotifyOfPropertyChange();
            }
        }

        public double? VisualUpperPrice
        {
            get
            {
                return visualUpperPrice;
            }
            set
            {
                if (Nullable.Equals(visualUpperPrice, value))
                {
                    return;
                }

                visualUpperPrice = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// True only for a present, non-negligible value; the sign is ignored, so -0.5 counts as
        /// consumption.
        /// </summary>
        [JsonIgnore]
        public bool WithConsumption => VisualConsumption != null && Math.Abs(VisualConsumption.Value) >= _tol;

        [JsonIgnore]
        public bool WithProductConsumption => VisualProduction != null && Math.Abs(VisualProduction.Value) >= _tol;


        /// <summary>
        /// Exact complement of WithConsumption: a null value or one below the tolerance is
        /// rejected, so exactly one of the two is true for any value.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => VisualConsumption == null || Math.Abs(VisualConsumption.Value) < _tol;

        /// <summary>
        /// Exact complement of WithProductConsumption, with the same null and tolerance rules.
        /// </summary>
        [JsonIgnore]
        public bool RejectedProduct => VisualProduction == null || Math.Abs(VisualProduction.Value) < _tol;

        /// <summary>
        /// True when either bound is present, even if the other is null.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraint => VisualMinimum != null || VisualMaximum != null;


        #region Error

        /// <summary>
        /// Row-level error text. It is JsonIgnore, so it is not serialized with the row.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                if (string.Equals(error, value))
                {
                    return;
                }

                error = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Returns null for every column, so errors are reported only at row level through Error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text, which replaces any earlier error.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }
        #endregion
        #endregion


        #region IHasCustomRowColor

        public string RowColorName
        {
            get
            {
                return rowColorName;
            }
            set
            {
                if (string.Equals(rowColorName, value))
                {
                    return;
                }

                rowColorName = value;
                NotifyOfPropertyChange(nameof(RowColor));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Backed by RowColorName. The getter resolves the stored name on every read, and the
        /// setter stores the colour's name.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get
            {
                return NorrorelColor.GetByName(RowColorName);
            }
            set
            {
                // The static Equals handles nulls on both sides. Assigning null clears the stored
                // name.
                if (Equals(this.RowColor, value))
                {
                    return;
                }

                this.RowColorName = value?.Name;
                NotifyOfPropertyChange();
            }
        }

        public string AlternateRowColorName
        {
            get
            {
                return alternateRowColorName;
            }
            set
            {
                if (string.Equals(alternateRowColorName, value))
                {
                    return;
                }

                alternateRowColorName = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Same name-backed pattern as RowColor, for the alternate row colour.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get
            {
                return NorrorelColor.GetByName(this.AlternateRowColorName);
            }
            set
            {
                if (Equals(this.AlternateRowColor, value))
                {
                    return;
                }

                this.AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange();
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// For example, a typed id followed by " - " and the material code, which is enough to tell
        /// rows apart in logs and debugger views.
        /// </summary>
        public override string ToString()
        {
            return $"{MaterialTypedId} - {Code}";
        }
        #endregion

        /// <summary>
        /// Built on each read from the type name and the material's domain key. Both setters notify
        /// this property when they change.
        /// </summary>
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(MaterialTypeName, MaterialDomainKey);

    }
}
