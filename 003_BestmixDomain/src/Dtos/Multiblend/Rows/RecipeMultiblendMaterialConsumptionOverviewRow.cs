/*
 * Holds one material row of a multiblend material-consumption overview as a bindable object. It
 * keeps the material's identity (id, type name, site and optional dimension), text copied from the
 * material, price data, availability and the consumption and constraint values. A row is built in
 * one of two ways. From a formula project material, it records the formulas that use it and copies
 * that material's price data. From a product-only material, it gets an empty formula set, a
 * read-only price and distinct row colours. Callers then fill consumption and limits through
 * SetGlobalMaterialConstraint, UpdateGlobalMaterialConstraint and SetAvailability. Setters return
 * early on an unchanged value; otherwise they also notify the computed properties that read them,
 * such as Image, DomainKey and the consumption flags.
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
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// The row implements IDataErrorInfo, but its column indexer always returns null, so per-column
    /// validation never reports a message. Only the entity-level Error string, set through
    /// SetEntityError, carries an error. The derived properties are computed on each read and not
    /// stored, so a setter must notify every computed property that reads the value it changes.
    /// </summary>
    public class RecipeMultiblendMaterialConsumptionOverviewRow : OverwritableObjectWithListObjects, IHasDomainKey, IMultiblendMaterialRowWithPriceData,
        IHasMultiblendMaterialPriceDecoration, IHasSiteId, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId
    {
        /// <summary>
        /// Tolerance below which an absolute consumption counts as zero. For example, 5e-7 makes a
        /// row Rejected, while 2e-6 or -2e-6 counts as WithConsumption.
        /// </summary>
        private const double _tol = 1e-6;

        #region data inhoud

        #region Material identification
        /// <summary>
        /// The key has four parts when DimensionId has a value and three when it is null. Two rows
        /// for the same material and site but different dimensions therefore get different keys.
        /// The setters of Id, MaterialTypeName, SiteId and DimensionId all notify this property
        /// because it is computed and never stored.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => DimensionId.HasValue ?
            CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId) :
            CreateDomainKey(Id, MaterialTypeName, SiteId);

        private int _id;

        /// <summary>
        /// The DomainKeyField numbers 1 to 4 on Id, MaterialTypeName, SiteId and DimensionId follow
        /// the order in which DomainKey passes these values to CreateDomainKey.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;

            set
            {
                // The early return stops a repeated assignment of the same id from raising change
                // notifications again.
                if (_id == value)
                {
                    return;
                }

                _id = value;
                // DomainKey and MaterialTypedId are both built from Id, so bound views must be
                // told they changed too.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string _materialtype;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => _materialtype;

            set
            {
                // The comparison is ordinal, so a change that differs only in letter case still
                // counts as a new type name and raises notifications.
                if (string.Equals(_materialtype, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialtype = value;
                // The type name feeds DomainKey, MaterialType, MaterialTypedId and AutomationId.
                // It also feeds Image, whose last fallback is MaterialType.Image, so all of these
                // are refreshed.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary> The type this row contains </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Combines the type name and id on each read. ToString uses it as the first part of its
        /// text.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        private int _site;

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        public int SiteId
        {
            get => _site;

            set
            {
                if (_site == value)
                {
                    return;
                }

                // SiteId is the third part of the domain key. The constructors never set it, so it
                // stays 0 until SetGlobalMaterialConstraint copies the constraint's site, which
                // changes DomainKey.
                _site = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        private string _sitename;

        /// <summary>
        /// Display text of the site only; it is not part of the key. SetGlobalMaterialConstraint
        /// fills it from the constraint site's description, or null when that site is missing.
        /// </summary>
        public string Site
        {
            get => _sitename;
            set
            {
                if (string.Equals(_sitename, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sitename = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        private int? _dimensionId;

        /// <summary>
        /// The value is stored in JSON under the short name "Dim". Changing that name would stop
        /// existing serialized rows from restoring their dimension.
        /// </summary>
        [DomainKeyField(4)]
        [ProtectedField]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get => _dimensionId;

            set
            {
                if (_dimensionId == value)
                {
                    return;
                }

                _dimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        private bool _hasFormulasForSiteFilter;

        public bool HasFormulasForSiteFilter
        {
            get => _hasFormulasForSiteFilter;

            set
            {
                if (_hasFormulasForSiteFilter == value)
                {
                    return;
                }

                _hasFormulasForSiteFilter = value;
                NotifyOfPropertyChange(nameof(HasFormulasForSiteFilter));
            }
        }

        #region ProductOnlyMaterial

        private bool _productOnlyMaterial;
        /// <summary>
        /// Set to false by the project-material path and to true by the product-only path, so it
        /// tells which constructor built the row.
        /// </summary>
        public bool ProductOnlyMaterial
        {
            get => _productOnlyMaterial;
            set
            {
                if (_productOnlyMaterial == value)
                {
                    return;
                }

                _productOnlyMaterial = value;
                NotifyOfPropertyChange(nameof(ProductOnlyMaterial));
            }
        }
        #endregion
        #endregion

        #region constructors

        /// <summary> Constructor (json) </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialConsumptionOverviewRow() { }


        /// <summary>
        /// Builds a row for a material used in the project's formulas. Id and MaterialTypeName are
        /// set before SetFormulaProjectMaterial, so the key and type-based values are in place
        /// before the descriptive data arrives. SiteId is left at 0 until a constraint is applied.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionOverviewRow(
            FormulaProjectMaterial projectMaterial, int? dimensionId, int? dataLanguageId)
        {
            Id = projectMaterial.Id;
            MaterialTypeName = projectMaterial.MaterialTypeName;
            DimensionId = dimensionId;
            SetFormulaProjectMaterial(projectMaterial, dataLanguageId);
        }

        /// <summary>
        /// Builds a row for a material that only appears in products. SetProductOnlyMaterial then
        /// gives it an empty formula set, a read-only price and the product-only row colours.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionOverviewRow(
            IMaterial productMaterial, int? dimensionId, int? dataLanguageId)
        {
            Id = productMaterial.Id;
            MaterialTypeName = productMaterial.MaterialTypeName;
            DimensionId = dimensionId;
            SetProductOnlyMaterial(productMaterial, dataLanguageId);
        }


        #endregion


        #region BaseFormulaProjectMaterial

        /// <summary>
        /// Ids of the formulas the project material appears in; product-only rows get an empty set.
        /// The setter compares with Equals, and HashSet does not override it, so this is a
        /// reference comparison: a new set with the same ids still raises a notification.
        /// </summary>
        private HashSet<int> _usedInMainFormulas;

        public HashSet<int> UsedInMainFormulas
        {
            get => _usedInMainFormulas;

            set
            {
                if (Equals(_usedInMainFormulas, value))
                {
                    return;
                }

                _usedInMainFormulas = value;
                NotifyOfPropertyChange(nameof(UsedInMainFormulas));
            }
        }

        private double? _visualAveragePrice;

        public double? VisualAveragePrice
        {
            get => _visualAveragePrice;

            set
            {
                if (_visualAveragePrice == value)
                {
                    return;
                }

                _visualAveragePrice = value;
                NotifyOfPropertyChange(nameof(VisualAveragePrice));
            }
        }


        /// <summary>
        /// Fills the row from a project material. SetMaterial must run before the recipe checks
        /// below, because it sets IsRecipe. Moving those checks above it would read the previous
        /// IsRecipe value, which is false on a new row, and no recipe would ever be marked fixed or
        /// manual.
        /// </summary>
        private void SetFormulaProjectMaterial(
            FormulaProjectMaterial projectMaterial, int? dataLanguageId)
        {
            // The ids are copied into a new set, so later changes to the project material's
            // formula collection do not show through this row.
            UsedInMainFormulas = new HashSet<int>(projectMaterial.Formulas);

            SetPriceData(projectMaterial);

            SetMaterial(projectMaterial.Material, dataLanguageId);

            // With a data language, the description is the translation for that language; without
            // one, it is the material's default description text.
            Description = dataLanguageId.HasValue ?
                projectMaterial.GetMaterialDescription((int)dataLanguageId) :
                projectMaterial.MaterialDescription;

            // The && stops the cast to ListRecipe from running unless the type name says recipe,
            // so other material types never hit an invalid cast. The composition state is compared
            // by its name string.
            IsFixedRecipe = IsRecipe &&
                ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;

            IsManualRecipe = IsRecipe &&
                ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;

            EnzymeTypeName = projectMaterial.EnzymeType.Name;

            // Marks the row as coming from a project material, in contrast to
            // SetProductOnlyMaterial, which sets this to true.
            ProductOnlyMaterial = false;
        }


        #endregion

        #region BaseMaterial

        /// <summary>
        /// Fills a row for a material that appears only in products. No price data is copied, and
        /// the price is forced read-only, so this row cannot take a price edit.
        /// </summary>
        private void SetProductOnlyMaterial(IMaterial productMaterial, int? dataLanguageId)
        {
            UsedInMainFormulas = new HashSet<int>();

            // SetMaterial sets IsIngredient, which the enzyme-type choice further down relies on,
            // so this call has to come first.
            SetMaterial(productMaterial, dataLanguageId);

            Description = dataLanguageId.HasValue ?
                productMaterial.Description.GetText((int)dataLanguageId) :
                productMaterial.DescriptionText;

            IsFixedRecipe = false;
            IsManualRecipe = false;

            IsPriceReadOnly = true;

            // Only ingredients carry an enzyme type; the cast is guarded by IsIngredient and the
            // value is converted from the ingredient's own enzyme type. Every other material gets
            // EnzymeType.None.
            EnzymeTypeName = IsIngredient ?
                EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListIngredient)productMaterial).EnzymeType).Name :
                EnzymeType.None.Name;

            ProductOnlyMaterial = true;

            // Both colours are stored as names through the RowColor and AlternateRowColor setters,
            // so they survive serialization.
            RowColor = BestmixColor.ProductOnlyMaterial;
            AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
        }

        #endregion

        #region NorrorelBase

        /// <summary>
        /// Copies the price state of a project material into the row. Because it is public, it can
        /// be called again later to refresh prices without rebuilding the row. The site and
        /// customer texts use null-conditional access, so a price with no site or customer leaves
        /// those fields null.
        /// </summary>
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

        private double? _visualPrice;

        public double? VisualPrice
        {
            get => _visualPrice;

            set
            {
                if (_visualPrice == value)
                {
                    return;
                }

                _visualPrice = value;
                NotifyOfPropertyChange(nameof(VisualPrice));
            }
        }

        private bool _isPriceOverlay;

        public bool IsPriceOverlay
        {
            get => _isPriceOverlay;

            set
            {
                if (_isPriceOverlay == value)
                {
                    return;
                }

                _isPriceOverlay = value;
                NotifyOfPropertyChange(nameof(IsPriceOverlay));
            }
        }



        private bool _isPriceDefault;

        public bool IsPriceDefault
        {
            get => _isPriceDefault;

            set
            {
                if (_isPriceDefault == value)
                {
                    return;
                }

                _isPriceDefault = value;
                NotifyOfPropertyChange(nameof(IsPriceDefault));
            }
        }


        private bool _isPriceReadOnly;

        public bool IsPriceReadOnly
        {
            get => _isPriceReadOnly;
            set
            {
                if (_isPriceReadOnly == value)
                {
                    return;
                }

                _isPriceReadOnly = value;
                NotifyOfPropertyChange(nameof(IsPriceReadOnly));
            }
        }

        private int? _costSiteId;

        public int? IngredientPriceSiteId
        {
            get => _costSiteId;
            set
            {
                if (_costSiteId == value)
                {
                    return;
                }

                _costSiteId = value;
                NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
            }
        }

        private int? _costCustomerId;

        public int? IngredientPriceCustomerId
        {
            get => _costCustomerId;
            set
            {
                if (_costCustomerId == value)
                {
                    return;
                }

                _costCustomerId = value;
                NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
            }
        }

        private string _ingredientPriceSite;

        public string IngredientPriceSite
        {
            get => _ingredientPriceSite;

            set
            {
                if (_ingredientPriceSite == value)
                {
                    return;
                }

                _ingredientPriceSite = value;
                NotifyOfPropertyChange(nameof(IngredientPriceSite));
            }
        }


        private string _ingredientPriceCustomer;

        public string IngredientPriceCustomer
        {
            get => _ingredientPriceCustomer;

            set
            {
                if (_ingredientPriceCustomer == value)
                {
                    return;
                }

                _ingredientPriceCustomer = value;
                NotifyOfPropertyChange(nameof(IngredientPriceCustomer));
            }
        }
        #endregion

        #region CodedDomainObject


        /// <summary>
        /// Copies descriptive data from any material. Optional capabilities are probed with
        /// as-casts: a material that does not implement IHasSite, IHasCustomer, IHasVersion or
        /// IHasStatus leaves the matching field null. Text fields use the translation for
        /// dataLanguageId when one is given and the default text otherwise.
        /// </summary>
        private void SetMaterial(IMaterial material, int? dataLanguageId)
        {
            Code = material.Code;

            ExtendedDescription = dataLanguageId.HasValue ?
                material.ExtendedDescription.GetText((int)dataLanguageId) :
                material.ExtendedDescriptionText;

            MaterialSite = dataLanguageId.HasValue ?
                (material as IHasSite)?.Site?.Description.GetText((int)dataLanguageId) :
                (material as IHasSite)?.Site?.DescriptionOrNoDescription;

            MaterialCustomer = dataLanguageId.HasValue ?
                (material as IHasCustomer)?.Customer?.Description.GetText((int)dataLanguageId) :
                (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

            MaterialVersion = (material as IHasVersion)?.DisplayVersion;
            MaterialStatusDescription = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;

            // Article fields are assigned only for materials that have an article. For other
            // materials they keep their current values, which are null on a newly built row.
            if (material is IHasArticle articleMaterial)
            {
                MaterialArticleCode = articleMaterial.Article?.Code;
                MaterialArticleDescription = dataLanguageId.HasValue ?
                    articleMaterial.Article?.Description.GetText((int)dataLanguageId) :
                    articleMaterial.Article?.DescriptionText;
            }

            // These type flags are derived from the type name. Later steps depend on them:
            // ActiveVersion and PriceBaseName here, and the recipe and enzyme checks in the two
            // Set methods.
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
            IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
            // The && guards the cast to ListProduct, so ActiveVersion can only be true for
            // products.
            ActiveVersion = IsProduct && ((ListProduct)material).ActiveVersion;

            // Only ingredients have a price base; for every other type it is cleared to null.
            PriceBaseName = IsIngredient ? ((ListIngredient)material).PriceBaseName : null;

            // The material's own domain key is kept because AutomationId is built from it.
            MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;
        }

        private string _code;
        public string Code
        {
            get => _code;

            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }
        #endregion

        #region NamedDomainObject

        private string _description;

        public string Description
        {
            get => _description;

            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }
        #endregion

        #region ExtendedDescriptionObject

        private string _extendedDescription;

        public string ExtendedDescription
        {
            get => _extendedDescription;

            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }
        #endregion



        #region HasSite

        private string _materialSite;

        public string MaterialSite
        {
            get => _materialSite;

            set
            {
                if (string.Equals(_materialSite, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialSite = value;
                NotifyOfPropertyChange(nameof(MaterialSite));
            }
        }
        #endregion

        #region HasCustomer

        private string _customer;

        public string MaterialCustomer
        {
            get => _customer;

            set
            {
                if (string.Equals(_customer, value, StringComparison.Ordinal))
                {
                    return;
                }

                _customer = value;
                NotifyOfPropertyChange(nameof(MaterialCustomer));
            }
        }

        #endregion

        #region VersionObject

        private int? _version;

        public int? MaterialVersion
        {
            get => _version;

            set
            {
                if (_version == value)
                {
                    return;
                }

                _version = value;
                NotifyOfPropertyChange(nameof(MaterialVersion));
            }
        }
        #endregion

        #region HasStatus

        private string _materialStatusDescription;

        public string MaterialStatusDescription
        {
            get => _materialStatusDescription;

            set
            {
                if (string.Equals(_materialStatusDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialStatusDescription = value;
                NotifyOfPropertyChange(nameof(MaterialStatusDescription));
            }
        }

        #endregion

        #region HasAvailability


        /// <summary>
        /// The enabled flag feeds both availability images, so both are notified when it changes.
        /// </summary>
        private bool _availabilityEnabled;

        public bool MaterialAvailabilityEnabled
        {
            get => _availabilityEnabled;

            set
            {
                if (_availabilityEnabled == value)
                {
                    return;
                }

                _availabilityEnabled = value;

                NotifyOfPropertyChange(nameof(AvailabilityImage));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityEnabled));
            }
        }

        /// <summary>
        /// The availability is stored as its name string, and MaterialAvailability is looked up
        /// from this name on each read. Every property that uses the name, including the tooltip,
        /// is notified here.
        /// </summary>
        private string _availability;
        public string MaterialAvailabilityName
        {
            get => _availability;

            set
            {
                if (string.Equals(_availability, value, StringComparison.Ordinal))
                {
                    return;
                }

                _availability = value;

                NotifyOfPropertyChange(nameof(MaterialAvailability));
                NotifyOfPropertyChange(nameof(AvailabilityImage));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
                NotifyOfPropertyChange(nameof(StatusTooltip));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityName));
            }
        }

        /// <summary>
        /// Marks an availability that comes from an overlay. It switches the yellow overlay in
        /// MaterialAvailabilityImage and is passed to the tooltip helper.
        /// </summary>
        private bool _isFromAvailabilityOverlay;
        public bool IsFromAvailabilityOverlay
        {
            get => _isFromAvailabilityOverlay;

            set
            {
                if (_isFromAvailabilityOverlay == value) return;

                _isFromAvailabilityOverlay = value;

                NotifyOfPropertyChange(nameof(StatusTooltip));
                NotifyOfPropertyChange(nameof(MaterialAvailabilityImage));
                NotifyOfPropertyChange(nameof(IsFromAvailabilityOverlay));
            }
        }

        /// <summary>
        /// Not serialized; the name property carries the value instead. The setter compares against
        /// the looked-up current value. Assigning null clears the name, and the name's setter
        /// raises the dependent notifications.
        /// </summary>
        [JsonIgnore]
        public BestmixMaterialAvailability MaterialAvailability
        {
            get => BestmixMaterialAvailability.GetByName(MaterialAvailabilityName);

            set
            {
                if (Equals(MaterialAvailability, value))
                {
                    return;
                }

                MaterialAvailabilityName = value?.Name;
                NotifyOfPropertyChange(nameof(MaterialAvailability));
            }
        }

        /// <summary>
        /// Rebuilt by the helper on each read from the enabled flag and the availability name.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage AvailabilityImage =>
            MaterialRowAvailabilityHelper.GetMaterialAvailabilityImage(
                MaterialAvailabilityEnabled, MaterialAvailabilityName);

        [JsonIgnore]
        public NorrorelTranslateToken StatusTooltip =>
            MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(
                MaterialAvailabilityName, IsFromAvailabilityOverlay);

        /// <summary>
        /// A new object is built on each read. It wraps AvailabilityImage with a yellow circle
        /// overlay that is shown only when IsFromAvailabilityOverlay is true, and it carries the
        /// same tooltip that StatusTooltip returns.
        /// </summary>
        [JsonIgnore]
        public IHasBaseImageWithConditionalOverlay MaterialAvailabilityImage =>
            new ImageWithConditionalOverlay(
                AvailabilityImage, NorrorelImage.Circle_Yellow,
                MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(
                    MaterialAvailabilityName, IsFromAvailabilityOverlay),
                IsFromAvailabilityOverlay);
        #endregion

        #region HasArticle

        private string _article;
        public string MaterialArticleCode
        {
            get => _article;
            set
            {
                if (string.Equals(_article, value, StringComparison.Ordinal))
                {
                    return;
                }

                _article = value;
                NotifyOfPropertyChange(nameof(MaterialArticleCode));
            }
        }

        private string _articledDescription;
        public string MaterialArticleDescription
        {
            get => _articledDescription;
            set
            {
                if (string.Equals(_articledDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _articledDescription = value;
                NotifyOfPropertyChange(nameof(MaterialArticleDescription));
            }
        }

        #endregion

        #region DomainTypeHelperItems

        private bool _isIngredient;
        public bool IsIngredient
        {
            get => _isIngredient;

            set
            {
                if (_isIngredient == value)
                {
                    return;
                }

                _isIngredient = value;
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }

        private bool _isRecipeBase;
        public bool IsRecipeBase
        {
            get => _isRecipeBase;

            set
            {
                if (_isRecipeBase == value)
                {
                    return;
                }

                _isRecipeBase = value;
                NotifyOfPropertyChange(nameof(IsRecipeBase));
            }
        }

        private bool _isRecipe;
        public bool IsRecipe
        {
            get => _isRecipe;

            set
            {
                if (_isRecipe == value)
                {
                    return;
                }

                _isRecipe = value;
                NotifyOfPropertyChange(nameof(IsRecipe));
            }
        }

        private bool _isProduct;
        public bool IsProduct
        {
            get => _isProduct;

            set
            {
                if (_isProduct == value)
                {
                    return;
                }

                _isProduct = value;
                // Image gives products their own icon, so a change here must refresh it.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsProduct));
            }
        }

        private bool _activeVersion;
        public bool ActiveVersion
        {
            get => _activeVersion;

            set
            {
                if (_activeVersion == value)
                {
                    return;
                }

                _activeVersion = value;
                // An active product version selects a different icon in Image, so Image is
                // notified as well.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ActiveVersion));
            }
        }

        private string _priceBaseName;
        public string PriceBaseName
        {
            get => _priceBaseName;
            set
            {
                if (string.Equals(_priceBaseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _priceBaseName = value;
                NotifyOfPropertyChange(nameof(PriceBaseName));
            }
        }

        private bool _isFixedRecipe;
        public bool IsFixedRecipe
        {
            get => _isFixedRecipe;

            set
            {
                if (_isFixedRecipe == value)
                {
                    return;
                }

                _isFixedRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsFixedRecipe));
            }
        }

        private bool _isManualRecipe;
        public bool IsManualRecipe
        {
            get => _isManualRecipe;

            set
            {
                if (_isManualRecipe == value)
                {
                    return;
                }

                _isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }

        private string _enzymeTypeName;
        public string EnzymeTypeName
        {
            // A null field is read back as "Unknown", so EnzymeType is looked up by that name and
            // JSON writes "Unknown" instead of null. The setter still compares against the raw
            // field, so assigning null to a null field returns early.
            get => _enzymeTypeName ?? "Unknown";

            set
            {
                if (string.Equals(_enzymeTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _enzymeTypeName = value;
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(EnzymeTypeName));
            }
        }

        /// <summary>
        /// Looked up by name on each read, so it always follows EnzymeTypeName, including the
        /// "Unknown" fallback.
        /// </summary>
        [JsonIgnore]
        public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);

        [JsonIgnore]
        public bool IsEnzyme => EnzymeType.IsEnzyme(EnzymeType);

        /// <summary>
        /// The material's own domain key, which is not the row's key. Its setter notifies
        /// AutomationId, which is built from it.
        /// </summary>
        private string _materialDomainKey;
        public string MaterialDomainKey
        {
            get => _materialDomainKey;
            set
            {
                if (string.Equals(_materialDomainKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialDomainKey = value;
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(MaterialDomainKey));
            }
        }
        #endregion

        /// <summary>
        /// The checks run in priority order and the first match wins. A product with ActiveVersion
        /// true shows ActiveProduct, not Product, because its check comes first, and an enzyme
        /// shows Enzyme whatever else is true. Reordering the checks changes which icon a row
        /// shows. When none match, the material type's own image is used.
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
                return MaterialType.Image;
            }
        }


        /// <summary>
        /// Copies a constraint's consumption, use flag, site, limits, cost range, sum extrema and
        /// price bounds into the row, then returns the row so calls can be chained. A null
        /// constraint changes nothing but still returns the row. Copying SiteId changes DomainKey.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionOverviewRow SetGlobalMaterialConstraint<T>(T materialConstraint)
            where T : IHasConsumption, IVisualProductConsumption, IHasUseMinMaxLowerUpperLimit, IHasSite,
            IHasVisualMinMax, IHasRestrictionSensitivity, IHasLowerUpperPrice, IHasVisualSumExtrema
        {
            if (materialConstraint != null)
            {
                VisualConsumption = materialConstraint.VisualConsumption;
                VisualProductConsumption = materialConstraint.VisualProductConsumption;
                VisualPreviousSolutionConsumption = materialConstraint.VisualPreviousSolutionConsumption;
                Use = materialConstraint.Use;
                SiteId = materialConstraint.SiteId;
                Site = materialConstraint.Site?.DescriptionOrNoDescription;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
                // The constraint's cost names map to different row names: VisualCostUnit goes to
                // VisualCostPerUnit, VisualCostFrom to VisualFrom and VisualCostTill to
                // VisualTill.
                VisualCostPerUnit = materialConstraint.VisualCostUnit;
                VisualFrom = materialConstraint.VisualCostFrom;
                VisualTill = materialConstraint.VisualCostTill;
                VisualSumMinima = materialConstraint.VisualSumMinima;
                VisualSumMaxima = materialConstraint.VisualSumMaxima;
                VisualLowerPrice = materialConstraint.VisualLowerPrice;
                VisualUpperPrice = materialConstraint.VisualUpperPrice;
            }

            return this;
        }
        /// <summary>
        /// Refreshes only Use, VisualMinimum and VisualMaximum. The consumption, site, cost and
        /// price fields set by SetGlobalMaterialConstraint are left as they are. A null constraint
        /// does nothing.
        /// </summary>
        public void UpdateGlobalMaterialConstraint<T>(T materialConstraint)
            where T : IHasUseMinMaxLowerUpperLimit, IHasVisualMinMax
        {
            if (materialConstraint != null)
            {
                Use = materialConstraint.Use;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
            }
        }
        /// <summary>
        /// Sets all three availability inputs together and returns the row for chaining. Each
        /// setter raises its own image and tooltip notifications, and the final state does not
        /// depend on the order of the three assignments.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionOverviewRow SetAvailability(
            bool availabilityEnabled, BestmixMaterialAvailability availability, bool isfromOverlay)
        {
            MaterialAvailabilityEnabled = availabilityEnabled;
            MaterialAvailability = availability;
            IsFromAvailabilityOverlay = isfromOverlay;
            return this;
        }
        #region Content

        #region Visualisation

        private double? _visualConsumption;

        public double? VisualConsumption
        {
            get => _visualConsumption;

            set
            {
                if (_visualConsumption == value)
                {
                    return;
                }

                // This value feeds both difference properties and both consumption flags, so all
                // four are notified with it.
                _visualConsumption = value;
                NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
                NotifyOfPropertyChange(nameof(WithConsumption));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(VisualConsumption));
            }
        }

        private double? _visualProductConsumption;

        public double? VisualProductConsumption
        {
            get => _visualProductConsumption;

            set
            {
                if (_visualProductConsumption == value)
                {
                    return;
                }

                _visualProductConsumption = value;
                NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(WithProductConsumption));
                NotifyOfPropertyChange(nameof(RejectedProduct));
                NotifyOfPropertyChange(nameof(VisualProductConsumption));
            }
        }

        /// <summary>
        /// Nullable subtraction gives null when either side is null. For example, a consumption of
        /// 12.5 and a product consumption of 10 give 2.5, but a null product consumption gives null
        /// and not 12.5.
        /// </summary>
        [JsonIgnore]
        public double? VisualProductConsumptionDiff =>
            VisualConsumption - VisualProductConsumption;

        private double? _visualPreviousSolutionConsumption;

        public double? VisualPreviousSolutionConsumption
        {
            get => _visualPreviousSolutionConsumption;

            set
            {
                if (_visualPreviousSolutionConsumption == value)
                {
                    return;
                }

                // Only VisualConsumptionDiff reads the previous-solution value, so it is the only
                // dependent notified.
                _visualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange(nameof(VisualConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualPreviousSolutionConsumption));
            }
        }

        /// <summary>
        /// The change from the previous solution. For example, 8 now against 10 before gives -2; it
        /// is null if either value is missing.
        /// </summary>
        [JsonIgnore]
        public double? VisualConsumptionDiff =>
            VisualConsumption - VisualPreviousSolutionConsumption;

        private bool _use;

        public bool Use
        {
            get => _use;

            set
            {
                if (_use == value)
                {
                    return;
                }

                _use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        #region VisualMinimum

        private double? _visualMinimum;

        public double? VisualMinimum
        {
            get => _visualMinimum;

            set
            {
                if (_visualMinimum == value)
                {
                    return;
                }

                _visualMinimum = value;
                // HasConstraint reads both bounds, so a change to either one must refresh it.
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        #endregion

        #region VisualMaximum

        private double? _visualMaximum;

        public double? VisualMaximum
        {
            get => _visualMaximum;

            set
            {
                if (_visualMaximum == value)
                {
                    return;
                }

                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        #endregion

        #region VisualCost/Income

        private double? _visualCostPerUnit;

        public double? VisualCostPerUnit
        {
            get => _visualCostPerUnit;

            set
            {
                if (_visualCostPerUnit == value)
                {
                    return;
                }

                _visualCostPerUnit = value;
                NotifyOfPropertyChange(nameof(VisualCostPerUnit));
            }
        }

        private double? _visualFrom;

        public double? VisualFrom
        {
            get => _visualFrom;

            set
            {
                if (_visualFrom == value)
                {
                    return;
                }

                _visualFrom = value;
                NotifyOfPropertyChange(nameof(VisualFrom));
            }
        }

        private double? _visualTill;

        public double? VisualTill
        {
            get => _visualTill;

            set
            {
                if (_visualTill == value)
                {
                    return;
                }

                _visualTill = value;
                NotifyOfPropertyChange(nameof(VisualTill));
            }
        }


        #endregion VisualCost/Income

        #region VisualSum

        private double? _visualSumMinima;
        public double? VisualSumMinima
        {
            get => _visualSumMinima;

            set
            {
                if (_visualSumMinima == value)
                {
                    return;
                }

                _visualSumMinima = value;
                NotifyOfPropertyChange(nameof(VisualSumMinima));
            }
        }

        private double? _visualSumMaxima;
        public double? VisualSumMaxima
        {
            get => _visualSumMaxima;

            set
            {
                if (_visualSumMaxima == value)
                {
                    return;
                }

                _visualSumMaxima = value;
                NotifyOfPropertyChange(nameof(VisualSumMaxima));
            }
        }

        #endregion VisualSum

        #region VisualPrice

        private double? _visualLowerPrice;

        public double? VisualLowerPrice
        {
            get => _visualLowerPrice;

            set
            {
                if (_visualLowerPrice == value)
                {
                    return;
                }

                _visualLowerPrice = value;
                NotifyOfPropertyChange(nameof(VisualLowerPrice));
            }
        }

        private double? _visualUpperPrice;

        public double? VisualUpperPrice
        {
            get => _visualUpperPrice;
            set
            {
                if (_visualUpperPrice == value)
                {
                    return;
                }

                _visualUpperPrice = value;
                NotifyOfPropertyChange(nameof(VisualUpperPrice));
            }
        }

        #endregion VisualPrice

        /// <summary>
        /// Uses the absolute value, so a negative consumption such as -0.5 still counts as
        /// consumption. A null value counts as none.
        /// </summary>
        [JsonIgnore]
        public bool WithConsumption => VisualConsumption.HasValue &&
                                       Math.Abs(VisualConsumption.Value) >= _tol;

        [JsonIgnore]
        public bool WithProductConsumption => VisualProductConsumption.HasValue &&
                                              Math.Abs(VisualProductConsumption.Value) >= _tol;

        /// <summary>
        /// The exact negation of WithConsumption. For example, null or 3e-7 gives true, while 0.01
        /// gives false.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => !VisualConsumption.HasValue ||
                                Math.Abs(VisualConsumption.Value) < _tol;

        /// <summary>
        /// The same rule as Rejected, applied to the product consumption.
        /// </summary>
        [JsonIgnore]
        public bool RejectedProduct => !VisualProductConsumption.HasValue ||
                                       Math.Abs(VisualProductConsumption.Value) < _tol;

        /// <summary>
        /// True when at least one bound is set. For example, a minimum of 5 with no maximum still
        /// counts as a constraint.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraint => VisualMinimum.HasValue || VisualMaximum.HasValue;

        private bool _isLimitedBySwing;


        public bool IsLimitedBySwing
        {
            get => _isLimitedBySwing;

            set
            {
                if (_isLimitedBySwing == value)
                {
                    return;
                }

                _isLimitedBySwing = value;
                NotifyOfPropertyChange(nameof(IsLimitedBySwing));
            }
        }
        #endregion
        #endregion
        #endregion

        #region IDataErrorInfo Members

        private string _error;

        /// <summary>
        /// The entity-level error message; it is not serialized. SetEntityError fills it with the
        /// translated text of a token.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;

            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }

                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary> Validation of the entity </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary> Set an error message for the entity </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the token's translated text, so the message is fixed in the language that was
            // active at the time of the call.
            Error = message.TokenTranslatedValue;
        }
        #endregion

        #region IHasCustomRowColor

        /// <summary>
        /// Backing name for RowColor. The colour is stored as a name so that it can be serialized,
        /// and RowColor resolves the name on each read.
        /// </summary>
        private string rowColorName;

        public string RowColorName
        {
            get => rowColorName;
            set
            {
                if (string.Equals(rowColorName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.rowColorName = value;
                this.NotifyOfPropertyChange(nameof(RowColor));
                this.NotifyOfPropertyChange(nameof(RowColorName));
            }
        }

        /// <summary>
        /// The setter compares against the colour looked up from the current name. It then stores
        /// the new colour's name, or null when the value is null.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => NorrorelColor.GetByName(RowColorName);

            set
            {
                if (Equals(RowColor, value))
                {
                    return;
                }

                RowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }


        private string _alternateRowColorName;

        public string AlternateRowColorName
        {
            get => _alternateRowColorName;
            set
            {
                if (string.Equals(_alternateRowColorName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alternateRowColorName = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
                NotifyOfPropertyChange(nameof(AlternateRowColorName));
            }
        }

        /// <summary>
        /// Works like RowColor, but for the alternate row colour.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => NorrorelColor.GetByName(AlternateRowColorName);

            set
            {
                if (Equals(AlternateRowColor, value))
                {
                    return;
                }

                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        #endregion IHasCustomRowColor

        /// <summary> Prettyprint string interpretation of the object </summary>
        public override string ToString()
        {
            // Produces the MaterialTypedId text, then " - ", then the material code; a null code
            // leaves only the id text and the separator.
            return MaterialTypedId + " - " + Code;
        }

        /// <summary>
        /// Built on each read from the type name and the material's own domain key. The setters of
        /// both values notify this property.
        /// </summary>
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(MaterialTypeName, MaterialDomainKey);
    }
}
