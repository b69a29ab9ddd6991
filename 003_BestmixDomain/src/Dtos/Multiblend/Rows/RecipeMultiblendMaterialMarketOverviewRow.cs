using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IMaterial = Bestmix.Domain.DomainObjectInterfaces.IMaterial;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// MaterialMarketOverviewRow that holds additional info for recipe market overview.
    /// </summary>
    public class RecipeMultiblendMaterialMarketOverviewRow : OverwritableObjectWithListObjects, IHasDomainKey, IMultiblendMaterialRowWithPriceData, IHasMultiblendMaterialPriceDecoration, IHasSiteId, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId
    {
        /// <summary>
        /// Tolerance for treating a consumption figure as zero. Values whose absolute size is below
        /// 0.000001 count as no consumption, so a solver residue such as 1e-9 shows the row as
        /// rejected rather than used.
        /// </summary>
        private const double _tol = 0.000001;

        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialMarketOverviewRow()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecipeMultiblendMaterialMarketOverviewRow class from a formula project material.
        /// </summary>
        /// <param name="projectMaterial">The formula project material.</param>
        /// <param name="dimensionId">The market dimension id.</param>
        /// <param name="dataLanguageId">The data language id.</param>
        public RecipeMultiblendMaterialMarketOverviewRow(FormulaProjectMaterial projectMaterial, int? dimensionId, int? dataLanguageId)
        {
            Id = projectMaterial.Id;
            MaterialTypeName = projectMaterial.MaterialTypeName;
            DimensionId = dimensionId;
            SetFormulaProjectMaterial(projectMaterial, dataLanguageId);
        }

        /// <summary>
        /// Initializes a new instance of the RecipeMultiblendMaterialMarketOverviewRow class for a product material that is not a project material.
        /// </summary>
        /// <param name="productMaterial">The product material.</param>
        /// <param name="dimensionId">The market dimension id.</param>
        /// <param name="dataLanguageId">The data language id.</param>
        public RecipeMultiblendMaterialMarketOverviewRow(Bestmix.Domain.DomainObjectInterfaces.IMaterial productMaterial, int? dimensionId, int? dataLanguageId)
        {
            Id = productMaterial.Id;
            MaterialTypeName = productMaterial.MaterialTypeName;
            DimensionId = dimensionId;
            SetProductOnlyMaterial(productMaterial, dataLanguageId);
        }

        /// <summary>
        /// Gets the OverwriteKey of the RecipeMultiblendMaterialMarketOverviewRow.
        /// </summary>
        [JsonIgnore]
        public string DomainKey
        {
            // The dimension is part of the key only when it is set, so a row with no market
            // dimension gets a three-part key. Two rows that differ only by a null versus a set
            // dimension never share a key.
            get { return DimensionId.HasValue ? CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId) : CreateDomainKey(Id, MaterialTypeName, SiteId); }
        }

        #region Properties loaded from MultiblendMaterialMarketOverviewRow

        /// <summary>
        /// Gets or sets the material id.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get { return id; }
            set
            {
                // Each key field raises a DomainKey change as well, so any binding or lookup that
                // depends on the key is refreshed when Id, MaterialTypeName, SiteId or DimensionId
                // changes.
                if (id == value)
                    return;

                id = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }
        private int id;

        /// <summary>
        /// Gets or sets the name of the material type.
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                if (string.Equals(materialTypeName, value))
                    return;

                materialTypeName = value;
                // The material type name feeds the key, the type, the icon, the typed id and the
                // automation id, so all of them are notified here.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }
        private string materialTypeName;

        /// <summary>
        /// Gets the type of the material.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get { return NorrorelDomainType.GetByName(MaterialTypeName); }
        }

        /// <summary>
        /// Gets the typed identification of the RecipeMultiblendMaterialMarketOverviewRow.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Gets or sets the site id.
        /// </summary>
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        public int SiteId
        {
            get { return siteId; }
            set
            {
                if (siteId == value)
                    return;

                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }
        private int siteId;

        /// <summary>
        /// Gets or sets the site.
        /// </summary>
        public string Site
        {
            get { return site; }
            set
            {
                if (string.Equals(site, value))
                    return;

                site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }
        private string site;

        /// <summary>
        /// Gets or sets the market dimension.
        /// </summary>
        [DomainKeyField(4)]
        [ProtectedField]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get { return dimensionId; }
            set
            {
                if (dimensionId == value)
                    return;

                dimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }
        private int? dimensionId;

        /// <summary>
        /// Gets or sets if has recipe for site filter.
        /// </summary>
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
        private bool hasFormulasForSiteFilter;

        /// <summary>
        /// Gets or sets if material is only in side of product-formula.
        /// </summary>
        public bool ProductOnlyMaterial
        {
            get { return productOnlyMaterial; }
            set
            {
                if (productOnlyMaterial == value)
                    return;

                productOnlyMaterial = value;
                NotifyOfPropertyChange(nameof(ProductOnlyMaterial));
            }
        }
        private bool productOnlyMaterial;

        private void SetFormulaProjectMaterial(FormulaProjectMaterial projectMaterial, int? dataLanguageId)
        {
            // The formula ids are copied into a new set so that later changes to the project
            // material's list do not alter this row.
            UsedInMainFormulas = new HashSet<int>(projectMaterial.Formulas);
            SetPriceData(projectMaterial);
            SetMaterial(projectMaterial.Material, dataLanguageId);
            Description = dataLanguageId.HasValue ? projectMaterial.GetMaterialDescription(dataLanguageId.Value) : projectMaterial.MaterialDescription;
            // The cast is guarded by IsRecipe, which SetMaterial sets on the line above. Calling
            // SetMaterial after this line would leave IsRecipe false from construction and never
            // flag the row as a fixed recipe.
            IsFixedRecipe = IsRecipe && ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
            // A recipe can be Fixed or Manual, never both, because both flags compare the same
            // composition state name against different states.
            IsManualRecipe = IsRecipe && ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
            EnzymeTypeName = projectMaterial.EnzymeType.Name;
            ProductOnlyMaterial = false;
        }

        private void SetProductOnlyMaterial(Bestmix.Domain.DomainObjectInterfaces.IMaterial productMaterial, int? dataLanguageId)
        {
            // A product-only material is used in no main formula, so it gets an empty set rather
            // than null.
            UsedInMainFormulas = new HashSet<int>();
            SetMaterial(productMaterial, dataLanguageId);
            Description = dataLanguageId.HasValue ? productMaterial.Description.GetText(dataLanguageId.Value) : productMaterial.DescriptionText;
            IsFixedRecipe = false;
            // Both recipe flags are cleared explicitly so the Image getter cannot pick a recipe
            // icon for a product-only row.
            IsManualRecipe = false;
            // Product-only materials carry no project price data, because SetPriceData is never
            // called on this path. The price is locked so the grid offers no edit on a price the
            // row does not own.
            IsPriceReadOnly = true;
            // Only ingredients carry an enzyme type on this path. Every other material type gets
            // None, so IsEnzyme stays false and Image falls through to the later checks.
            EnzymeTypeName = IsIngredient ? EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListIngredient)productMaterial).EnzymeType).Name : EnzymeType.None.Name;

            ProductOnlyMaterial = true;
            RowColor = BestmixColor.ProductOnlyMaterial;
            AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
        }

        /// <summary>
        /// Gets or sets the used in main formulas.
        /// </summary>
        public HashSet<int> UsedInMainFormulas
        {
            get { return usedInMainFormulas; }
            set
            {
                // Equals compares set references, not contents, so assigning a different set with
                // the same ids still raises a change notification.
                if (Equals(usedInMainFormulas, value))
                    return;

                usedInMainFormulas = value;
                NotifyOfPropertyChange(nameof(UsedInMainFormulas));
            }
        }
        private HashSet<int> usedInMainFormulas;

        /// <summary>
        /// Sets the price data from the formula project material.
        /// </summary>
        /// <param name="projectMaterial">The formula project material.</param>
        public void SetPriceData(FormulaProjectMaterial projectMaterial)
        {
            VisualPrice = projectMaterial.VisualPrice;
            IsPriceOverlay = projectMaterial.IsPriceOverlay;
            IsPriceDefault = projectMaterial.IsPriceDefault;
            IsPriceReadOnly = projectMaterial.IsPriceReadOnly;
            IngredientPriceSiteId = projectMaterial.IngredientPriceSiteId;
            IngredientPriceCustomerId = projectMaterial.IngredientPriceCustomerId;
            IngredientPriceSite = projectMaterial.IngredientPriceSite?.DescriptionOrNoDescription;
            IngredientPriceCustomer = projectMaterial.IngredientPriceCustomer?.DescriptionOrNoDescription;
        }

        /// <summary>
        /// Gets or sets the visual price.
        /// </summary>
        public double? VisualPrice
        {
            get { return visualPrice; }
            set
            {
                if (visualPrice == value)
                    return;

                visualPrice = value;
                NotifyOfPropertyChange(nameof(VisualPrice));
            }
        }
        private double? visualPrice;

        /// <summary>
        /// Gets if has price overlay.
        /// </summary>
        public bool IsPriceOverlay
        {
            get { return isPriceOverlay; }
            set
            {
                if (isPriceOverlay == value)
                    return;

                isPriceOverlay = value;
                NotifyOfPropertyChange(nameof(IsPriceOverlay));
            }
        }
        private bool isPriceOverlay;

        /// <summary>
        /// Gets if has price default.
        /// </summary>
        public bool IsPriceDefault
        {
            get { return isPriceDefault; }
            set
            {
                if (isPriceDefault == value)
                    return;

                isPriceDefault = value;
                NotifyOfPropertyChange(nameof(IsPriceDefault));
            }
        }
        private bool isPriceDefault;

        /// <summary>
        /// Gets if price is read only.
        /// </summary>
        public bool IsPriceReadOnly
        {
            get { return isPriceReadOnly; }
            set
            {
                if (isPriceReadOnly == value)
                    return;

                isPriceReadOnly = value;
                NotifyOfPropertyChange(nameof(IsPriceReadOnly));
            }
        }
        private bool isPriceReadOnly;

        /// <summary>
        /// Gets or sets ingredient visual price site id.
        /// </summary>
        public int? IngredientPriceSiteId
        {
            get { return ingredientPriceSiteId; }
            set
            {
                if (ingredientPriceSiteId == value)
                    return;

                ingredientPriceSiteId = value;
                NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
            }
        }
        private int? ingredientPriceSiteId;

        /// <summary>
        /// Gets or sets ingredient visual price customer id.
        /// </summary>
        public int? IngredientPriceCustomerId
        {
            get { return ingredientPriceCustomerId; }
            set
            {
                if (ingredientPriceCustomerId == value)
                    return;

                ingredientPriceCustomerId = value;
                NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
            }
        }
        private int? ingredientPriceCustomerId;

        /// <summary>
        /// Gets ingredient visual price site.
        /// </summary>
        public string IngredientPriceSite
        {
            get { return ingredientPriceSite; }
            set
            {
                if (string.Equals(ingredientPriceSite, value))
                    return;

                ingredientPriceSite = value;
                NotifyOfPropertyChange(nameof(IngredientPriceSite));
            }
        }
        private string ingredientPriceSite;

        /// <summary>
        /// Gets ingredient visual price customer.
        /// </summary>
        public string IngredientPriceCustomer
        {
            get { return ingredientPriceCustomer; }
            set
            {
                if (string.Equals(ingredientPriceCustomer, value))
                    return;

                ingredientPriceCustomer = value;
                NotifyOfPropertyChange(nameof(IngredientPriceCustomer));
            }
        }
        private string ingredientPriceCustomer;

        private void SetMaterial(Bestmix.Domain.DomainObjectInterfaces.IMaterial material, int? dataLanguageId)
        {
            Code = material.Code;
            ExtendedDescription = dataLanguageId.HasValue ? material.ExtendedDescription.GetText(dataLanguageId.Value) : material.ExtendedDescriptionText;
            // With a data language, the site text is the translation in that language. Without
            // one, it falls back to the description or its no-description placeholder. The casts
            // yield null for materials that do not expose a site.
            MaterialSite = dataLanguageId.HasValue ? (material as IHasSite)?.Site?.Description.GetText(dataLanguageId.Value) : (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            MaterialCustomer = dataLanguageId.HasValue ? (material as IHasCustomer)?.Customer?.Description.GetText(dataLanguageId.Value) : (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            MaterialVersion = (material as IHasVersion)?.DisplayVersion;
            MaterialStatus = dataLanguageId.HasValue ? (material as IHasStatus)?.Status?.Description.GetText(dataLanguageId.Value) : (material as IHasStatus)?.Status?.DescriptionOrNoDescription;
            // Article code and description are written only when the material has an article.
            // Otherwise they keep their earlier values rather than being cleared.
            if (material is IHasArticle hasArticle)
            {
                MaterialArticleCode = hasArticle.Article?.Code;
                MaterialArticleDescription = dataLanguageId.HasValue ? hasArticle.Article?.Description.GetText(dataLanguageId.Value) : hasArticle.Article?.DescriptionText;
            }
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
            IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
            // Only product materials carry ActiveVersion, so the cast runs only when IsProduct is
            // already true. IsProduct must be assigned before this line.
            ActiveVersion = IsProduct && ((ListProduct)material).ActiveVersion;
            // Only ingredients have a price base. Every other material type clears it to null.
            PriceBaseName = IsIngredient ? ((ListIngredient)material).PriceBaseName : null;
            MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code
        {
            get { return code; }
            set
            {
                if (string.Equals(code, value))
                    return;

                code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }
        private string code;

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value))
                    return;

                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }
        private string description;

        /// <summary>
        /// Gets or sets the extended description.
        /// </summary>
        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set
            {
                if (string.Equals(extendedDescription, value))
                    return;

                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }
        private string extendedDescription;

        /// <summary>
        /// Gets or sets the site description.
        /// </summary>
        public string MaterialSite
        {
            get { return materialSite; }
            set
            {
                if (string.Equals(materialSite, value))
                    return;

                materialSite = value;
                NotifyOfPropertyChange(nameof(MaterialSite));
            }
        }
        private string materialSite;

        /// <summary>
        /// Gets or sets the customer description.
        /// </summary>
        public string MaterialCustomer
        {
            get { return materialCustomer; }
            set
            {
                if (string.Equals(materialCustomer, value))
                    return;

                materialCustomer = value;
                NotifyOfPropertyChange(nameof(MaterialCustomer));
            }
        }
        private string materialCustomer;

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public int? MaterialVersion
        {
            get { return materialVersion; }
            set
            {
                if (materialVersion == value)
                    return;

                materialVersion = value;
                NotifyOfPropertyChange(nameof(MaterialVersion));
            }
        }
        private int? materialVersion;

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public string MaterialStatus
        {
            get { return materialStatus; }
            set
            {
                if (string.Equals(materialStatus, value))
                    return;

                materialStatus = value;
                NotifyOfPropertyChange(nameof(MaterialStatus));
            }
        }
        private string materialStatus;

        /// <summary>
        /// Gets or sets if material availability is enabled.
        /// </summary>
        public bool MaterialAvailabilityEnabled
        {
            get { return materialAvailabilityEnabled; }
            set
            {
                if (materialAvailabilityEnabled == value)
                    return;

                materialAvailabilityEnabled = value;
                NotifyOfPropertyChange(nameof(AvailabilityImage));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityEnabled));
            }
        }
        private bool materialAvailabilityEnabled;

        /// <summary>
        /// Gets or sets the availability name.
        /// </summary>
        public string MaterialAvailabilityName
        {
            get { return materialAvailabilityName; }
            set
            {
                if (string.Equals(materialAvailabilityName, value))
                    return;

                materialAvailabilityName = value;
                NotifyOfPropertyChange(nameof(MaterialAvailability));
                NotifyOfPropertyChange(nameof(AvailabilityImage));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
                NotifyOfPropertyChange(nameof(StatusTooltip));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityName));
            }
        }
        private string materialAvailabilityName;

        /// <summary>
        /// Gets or sets if availability is from availability overlay.
        /// </summary>
        public bool IsFromAvailabilityOverlay
        {
            get { return isFromAvailabilityOverlay; }
            set
            {
                if (isFromAvailabilityOverlay == value)
                    return;

                isFromAvailabilityOverlay = value;
                NotifyOfPropertyChange(nameof(StatusTooltip));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
                NotifyOfPropertyChange(nameof(IsFromAvailabilityOverlay));
            }
        }
        private bool isFromAvailabilityOverlay;

        /// <summary>
        /// Gets or sets the material availability.
        /// </summary>
        [JsonIgnore]
        public BestmixMaterialAvailability MaterialAvailability
        {
            get { return BestmixMaterialAvailability.GetByName(MaterialAvailabilityName); }
            set
            {
                if (Equals(MaterialAvailability, value))
                    return;

                // Only the name is stored and serialised. The enum-like value is rebuilt from the
                // name on every read, so setting null clears the name.
                MaterialAvailabilityName = value?.Name;
                NotifyOfPropertyChange(nameof(MaterialAvailability));
            }
        }

        /// <summary>
        /// Gets the availability image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage AvailabilityImage
        {
            get { return MaterialRowAvailabilityHelper.GetMaterialAvailabilityImage(MaterialAvailabilityEnabled, MaterialAvailabilityName); }
        }

        /// <summary>
        /// Gets the status tooltip.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusTooltip
        {
            get { return MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(MaterialAvailabilityName, IsFromAvailabilityOverlay); }
        }

        /// <summary>
        /// Gets the material availability.
        /// </summary>
        [JsonIgnore]
        public IHasBaseImageWithConditionalOverlay MaterialAvailabilityImage
        {
            get
            {
                // The yellow circle overlay is shown only when the availability comes from an
                // overlay. The tooltip text is the same one that StatusTooltip returns.
                return new ImageWithConditionalOverlay(AvailabilityImage, NorrorelImage.Circle_Yellow, (string)MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(MaterialAvailabilityName, IsFromAvailabilityOverlay), IsFromAvailabilityOverlay);
            }
        }

        /// <summary>
        /// Gets or sets the article code.
        /// </summary>
        public string MaterialArticleCode
        {
            get { return materialArticleCode; }
            set
            {
                if (string.Equals(materialArticleCode, value))
                    return;

                materialArticleCode = value;
                NotifyOfPropertyChange(nameof(MaterialArticleCode));
            }
        }
        private string materialArticleCode;

        /// <summary>
        /// Gets or sets the article description.
        /// </summary>
        public string MaterialArticleDescription
        {
            get { return materialArticleDescription; }
            set
            {
                if (string.Equals(materialArticleDescription, value))
                    return;

                materialArticleDescription = value;
                NotifyOfPropertyChange(nameof(MaterialArticleDescription));
            }
        }
        private string materialArticleDescription;

        /// <summary>
        /// Gets or sets if material is an ingredient.
        /// </summary>
        public bool IsIngredient
        {
            get { return isIngredient; }
            set
            {
                if (isIngredient == value)
                    return;

                isIngredient = value;
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }
        private bool isIngredient;

        /// <summary>
        /// Gets or sets if material is recipe base.
        /// </summary>
        public bool IsRecipeBase
        {
            get { return isRecipeBase; }
            set
            {
                if (isRecipeBase == value)
                    return;

                isRecipeBase = value;
                NotifyOfPropertyChange(nameof(IsRecipeBase));
            }
        }
        private bool isRecipeBase;

        /// <summary>
        /// Gets or sets if material is a recipe.
        /// </summary>
        public bool IsRecipe
        {
            get { return isRecipe; }
            set
            {
                if (isRecipe == value)
                    return;

                isRecipe = value;
                NotifyOfPropertyChange(nameof(IsRecipe));
            }
        }
        private bool isRecipe;

        /// <summary>
        /// Gets or sets if material is a product.
        /// </summary>
        public bool IsProduct
        {
            get { return isProduct; }
            set
            {
                if (isProduct == value)
                    return;

                isProduct = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsProduct));
            }
        }
        private bool isProduct;

        /// <summary>
        /// Gets or sets if material is active version.
        /// </summary>
        public bool ActiveVersion
        {
            get { return activeVersion; }
            set
            {
                if (activeVersion == value)
                    return;

                activeVersion = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ActiveVersion));
            }
        }
        private bool activeVersion;

        /// <summary>
        /// Gets or sets the price base name.
        /// </summary>
        public string PriceBaseName
        {
            get { return priceBaseName; }
            set
            {
                if (string.Equals(priceBaseName, value))
                    return;

                priceBaseName = value;
                NotifyOfPropertyChange(nameof(PriceBaseName));
            }
        }
        private string priceBaseName;

        /// <summary>
        /// Gets or sets if material is a fixed recipe.
        /// </summary>
        public bool IsFixedRecipe
        {
            get { return isFixedRecipe; }
            set
            {
                if (isFixedRecipe == value)
                    return;

                isFixedRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsFixedRecipe));
            }
        }
        private bool isFixedRecipe;

        /// <summary>
        /// Gets or sets if material is a manual recipe.
        /// </summary>
        public bool IsManualRecipe
        {
            get { return isManualRecipe; }
            set
            {
                if (isManualRecipe == value)
                    return;

                isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }
        private bool isManualRecipe;

        /// <summary>
        /// Gets or sets the enzyme type name.
        /// </summary>
        public string EnzymeTypeName
        {
            // A null enzyme type name is reported as "Unknown" so that EnzymeType.GetByName always
            // gets a name. The setter still compares against the raw field, so setting "Unknown"
            // on a fresh row raises notifications.
            get { return enzymeTypeName ?? "Unknown"; }
            set
            {
                if (string.Equals(enzymeTypeName, value))
                    return;

                enzymeTypeName = value;
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(EnzymeTypeName));
            }
        }
        private string enzymeTypeName;

        /// <summary>
        /// Gets the enzyme type.
        /// </summary>
        [JsonIgnore]
        public EnzymeType EnzymeType
        {
            get { return EnzymeType.GetByName(EnzymeTypeName); }
        }

        /// <summary>
        /// Gets if material is enzyme.
        /// </summary>
        [JsonIgnore]
        public bool IsEnzyme
        {
            get { return EnzymeType.IsEnzyme(EnzymeType); }
        }

        /// <summary>
        /// Gets or sets the material domain key.
        /// </summary>
        public string MaterialDomainKey
        {
            get { return materialDomainKey; }
            set
            {
                if (string.Equals(materialDomainKey, value))
                    return;

                materialDomainKey = value;
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(MaterialDomainKey));
            }
        }
        private string materialDomainKey;

        /// <summary>
        /// Gets the image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // The order of checks is the icon priority: enzyme beats active product, which
                // beats product, fixed recipe and manual recipe. Reordering them changes which
                // icon a row shows when several flags are true, for example an active product
                // version that is also an enzyme.
                if (IsEnzyme)
                    return BestmixImage.Enzyme;
                else if (ActiveVersion)
                    return BestmixImage.ActiveProduct;
                else if (IsProduct)
                    return BestmixImage.Product;
                else if (IsFixedRecipe)
                    return BestmixImage.FixedRecipe;
                else if (IsManualRecipe)
                    return BestmixImage.RecipeManual;
                else
                    return MaterialType.Image;
            }
        }
        #endregion

        /// <summary>
        /// Sets the material market constraint info.
        /// </summary>
        /// <param name="materialConstraint">The material market constraint from project.</param>
        public RecipeMultiblendMaterialMarketOverviewRow SetMaterialMarketConstraint(FormulaProjectMaterialMarketConstraint materialConstraint)
        {
            // A null constraint leaves every market figure untouched, and the row is still
            // returned so calls can be chained.
            if (materialConstraint != null)
            {
                VisualConsumption = materialConstraint.VisualConsumption;
                VisualPurchased = materialConstraint.VisualPurchased;
                VisualProductConsumption = materialConstraint.VisualProductConsumption;
                VisualPreviousSolutionConsumption = materialConstraint.VisualPreviousSolutionConsumption;
                VisualPreviousSolutionPurchased = materialConstraint.VisualPreviousSolutionPurchased;
                Use = materialConstraint.Use;
                // The constraint supplies the site, so it can change DomainKey after construction.
                // A row keyed before this call is keyed again afterwards.
                SiteId = materialConstraint.SiteId;
                Site = materialConstraint.Site?.DescriptionOrNoDescription;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
                VisualCostPerUnit = materialConstraint.VisualCostUnit;
                VisualFrom = materialConstraint.VisualCostFrom;
                VisualTill = materialConstraint.VisualCostTill;
                VisualLowerPrice = materialConstraint.VisualLowerPrice;
                VisualUpperPrice = materialConstraint.VisualUpperPrice;
            }

            return this;
        }

        /// <summary>
        /// Updates the material market constraint based on user interaction with market overview rows.
        /// </summary>
        /// <remarks>
        /// Only update user editable columns.
        /// </remarks>
        /// <param name="materialConstraint">The material market constraint from project.</param>
        public void UpdateMaterialMarketConstraint(FormulaProjectMaterialMarketConstraint materialConstraint)
        {
            // Only Use, VisualMinimum and VisualMaximum are copied, because these are the columns
            // the user can edit. Consumption, purchase and price figures keep their last values
            // until SetMaterialMarketConstraint runs again.
            if (materialConstraint != null)
            {
                Use = materialConstraint.Use;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
            }
        }

        #region Also from MultiblendMaterialMarketOverviewRow

        /// <summary>
        /// Sets the availability settings.
        /// </summary>
        /// <param name="availabilityEnabled">Indicates if availability is enabled.</param>
        /// <param name="availability">The availability.</param>
        /// <param name="isFromOverlay">Indicates if availability is from overlay.</param>
        public RecipeMultiblendMaterialMarketOverviewRow SetAvailability(bool availabilityEnabled, BestmixMaterialAvailability availability, bool isFromOverlay)
        {
            MaterialAvailabilityEnabled = availabilityEnabled;
            // The availability goes through its name property, which raises the image and tooltip
            // notifications. An availability that has no matching name reads back from GetByName
            // on the next get.
            MaterialAvailability = availability;
            IsFromAvailabilityOverlay = isFromOverlay;
            return this;
        }

        /// <summary>
        /// Gets or sets the visual consumption level.
        /// </summary>
        public double? VisualConsumption
        {
            get { return visualConsumption; }
            set
            {
                if (visualConsumption == value)
                    return;

                visualConsumption = value;
                // Consumption feeds all three differences and both consumption flags, so they are
                // all notified on every change.
                NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualPurchasedDiff));
                NotifyOfPropertyChange(nameof(WithConsumption));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(VisualConsumption));
            }
        }
        private double? visualConsumption;

        /// <summary>
        /// Gets or sets the visual purchased level.
        /// </summary>
        public double? VisualPurchased
        {
            get { return visualPurchased; }
            set
            {
                if (visualPurchased == value)
                    return;

                visualPurchased = value;
                NotifyOfPropertyChange(nameof(VisualPurchased));
            }
        }
        private double? visualPurchased;

        /// <summary>
        /// Gets or sets the visual product consumption.
        /// </summary>
        public double? VisualProductConsumption
        {
            get { return visualProductConsumption; }
            set
            {
                if (visualProductConsumption == value)
                    return;

                visualProductConsumption = value;
                NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(WithProductConsumption));
                NotifyOfPropertyChange(nameof(RejectedProduct));
                NotifyOfPropertyChange(nameof(VisualProductConsumption));
            }
        }
        private double? visualProductConsumption;

        /// <summary>
        /// Gets the visual product consumption diff.
        /// </summary>
        [JsonIgnore]
        public double? VisualProductConsumptionDiff
        {
            // The difference is null whenever either operand is null, following C# lifted
            // arithmetic. For example, 12.5 consumption and 10 product consumption give 2.5, and
            // 12.5 with null gives null.
            get { return VisualConsumption - VisualProductConsumption; }
        }

        /// <summary>
        /// Gets or sets the visual previous solution consumption.
        /// </summary>
        public double? VisualPreviousSolutionConsumption
        {
            get { return visualPreviousSolutionConsumption; }
            set
            {
                if (visualPreviousSolutionConsumption == value)
                    return;

                visualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualPreviousSolutionConsumption));
            }
        }
        private double? visualPreviousSolutionConsumption;

        /// <summary>
        /// Gets or sets the visual previous solution purchased.
        /// </summary>
        public double? VisualPreviousSolutionPurchased
        {
            get { return visualPreviousSolutionPurchased; }
            set
            {
                if (visualPreviousSolutionPurchased == value)
                    return;

                visualPreviousSolutionPurchased = value;
                NotifyOfPropertyChange(nameof(VisualPurchasedDiff));
                NotifyOfPropertyChange(nameof(VisualPreviousSolutionPurchased));
            }
        }
        private double? visualPreviousSolutionPurchased;

        /// <summary>
        /// Gets the visual consumption diff.
        /// </summary>
        [JsonIgnore]
        public double? VisualConsumptionDiff
        {
            // The change against the previous solution. For example, 8 now and 5 before gives 3.
            get { return VisualConsumption - VisualPreviousSolutionConsumption; }
        }

        /// <summary>
        /// Gets the visual purchased diff.
        /// </summary>
        [JsonIgnore]
        public double? VisualPurchasedDiff
        {
            // Current consumption is compared with the previous solution's purchased amount, not
            // with the current purchased amount. For example, 8 consumption and 6 previously
            // purchased gives 2.
            get { return VisualConsumption - VisualPreviousSolutionPurchased; }
        }

        /// <summary>
        /// Gets or sets if material is used.
        /// </summary>
        public bool Use
        {
            get { return use; }
            set
            {
                if (use == value)
                    return;

                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }
        private bool use;

        /// <summary>
        /// Gets or sets the visual minimum level.
        /// </summary>
        public double? VisualMinimum
        {
            get { return visualMinimum; }
            set
            {
                if (visualMinimum == value)
                    return;

                visualMinimum = value;
                // Both limits raise HasConstraint, because it is derived from them.
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }
        private double? visualMinimum;

        /// <summary>
        /// Gets or sets the visual maximum level.
        /// </summary>
        public double? VisualMaximum
        {
            get { return visualMaximum; }
            set
            {
                if (visualMaximum == value)
                    return;

                visualMaximum = value;
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }
        private double? visualMaximum;

        /// <summary>
        /// Gets or sets the visual cost per unit.
        /// </summary>
        public double? VisualCostPerUnit
        {
            get { return visualCostPerUnit; }
            set
            {
                if (visualCostPerUnit == value)
                    return;

                visualCostPerUnit = value;
                NotifyOfPropertyChange(nameof(VisualCostPerUnit));
            }
        }
        private double? visualCostPerUnit;

        /// <summary>
        /// Gets or sets the minimum visual cost per unit level.
        /// </summary>
        public double? VisualFrom
        {
            get { return visualFrom; }
            set
            {
                if (visualFrom == value)
                    return;

                visualFrom = value;
                NotifyOfPropertyChange(nameof(VisualFrom));
            }
        }
        private double? visualFrom;

        /// <summary>
        /// Gets or sets the maximum visual cost per unit level.
        /// </summary>
        public double? VisualTill
        {
            get { return visualTill; }
            set
            {
                if (visualTill == value)
                    return;

                visualTill = value;
                NotifyOfPropertyChange(nameof(VisualTill));
            }
        }
        private double? visualTill;

        /// <summary>
        /// Gets or sets the lower visual price level.
        /// </summary>
        public double? VisualLowerPrice
        {
            get { return visualLowerPrice; }
            set
            {
                if (visualLowerPrice == value)
                    return;

                visualLowerPrice = value;
                NotifyOfPropertyChange(nameof(VisualLowerPrice));
            }
        }
        private double? visualLowerPrice;

        /// <summary>
        /// Gets or sets the upper visual price level.
        /// </summary>
        public double? VisualUpperPrice
        {
            get { return visualUpperPrice; }
            set
            {
                if (visualUpperPrice == value)
                    return;

                visualUpperPrice = value;
                NotifyOfPropertyChange(nameof(VisualUpperPrice));
            }
        }
        private double? visualUpperPrice;

        /// <summary>
        /// Gets if has consumption.
        /// </summary>
        [JsonIgnore]
        public bool WithConsumption => (VisualConsumption is not null) && Math.Abs((double)VisualConsumption) >= _tol;

        /// <summary>
        /// Gets if has product consumption.
        /// </summary>
        [JsonIgnore]
        public bool WithProductConsumption => (VisualProductConsumption is not null) && Math.Abs((double)VisualProductConsumption) >= _tol;

        /// <summary>
        /// Gets if rejected.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => VisualConsumption is null || Math.Abs((double)VisualConsumption) < _tol;

        /// <summary>
        /// Gets if rejected in product-formula.
        /// </summary>
        [JsonIgnore]
        public bool RejectedProduct => VisualProductConsumption is null || Math.Abs((double)VisualProductConsumption) < _tol;

        /// <summary>
        /// Gets if has constraint.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraint => VisualMinimum is not null || VisualMaximum is not null;
        #endregion

        #region Error info
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get { return error; }
            set
            {
                if (string.Equals(error, value))
                    return;

                error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }
        private string error;

        /// <summary>
        /// Property getter
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <returns>The value string.</returns>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Sets an error message for the entity.
        /// </summary>
        /// <param name="message">The message translate token.</param>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            // The translated text of the token is stored, not the token itself. Error is not
            // serialised.
            Error = message.TokenTranslatedValue;
        }
        #endregion

        #region IHasCustomRowColor
        /// <summary>
        /// Gets or sets the row color name to override grid row color.
        /// </summary>
        public string RowColorName
        {
            get { return rowColorName; }
            set
            {
                if (string.Equals(rowColorName, value))
                    return;

                rowColorName = value;
                NotifyOfPropertyChange(nameof(RowColor));
                NotifyOfPropertyChange(nameof(RowColorName));
            }
        }
        private string rowColorName;

        /// <summary>
        /// Gets or sets the row color to override grid row color.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return NorrorelColor.GetByName(RowColorName); }
            set
            {
                // Colours are stored by name. An unknown name yields whatever GetByName returns
                // for it, and setting null clears the name.
                if (Equals(RowColor, value))
                    return;

                RowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        /// <summary>
        /// Gets or sets the alternate row color name to override grid row color.
        /// </summary>
        public string AlternateRowColorName
        {
            get { return alternateRowColorName; }
            set
            {
                if (string.Equals(alternateRowColorName, value))
                    return;

                alternateRowColorName = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
                NotifyOfPropertyChange(nameof(AlternateRowColorName));
            }
        }
        private string alternateRowColorName;

        /// <summary>
        /// Gets or sets the alternate row color used when GridLayoutEnabled is true. This allows the client to display grid rows in 2-row blocks with differing background shades.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return NorrorelColor.GetByName(AlternateRowColorName); }
            set
            {
                if (Equals(AlternateRowColor, value))
                    return;

                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        /// <summary>
        /// ToString.
        /// </summary>
        public override string ToString()
        {
            // The typed id plus code, used for display and debugging.
            return $"{MaterialTypedId} - {Code}";
        }
        #endregion

        #region IHasAutomationId
        /// <summary>
        /// Gets the automation id.
        /// </summary>
        public string AutomationId
        {
            get
            {
                // The automation id depends on the type name and the material's own domain key.
                // For that reason both setters notify AutomationId.
                return AutomationIdHelper.GetAutomationIdForDataRow(MaterialTypeName, MaterialDomainKey);
            }
        }
        #endregion
    }
}
