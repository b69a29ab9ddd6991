/*
 * Holds one material's consumption, limits, cost range, price and availability for one site, and
 * optionally one dimension, as a bindable row that raises property-change notifications. Each
 * setter returns early when the value is unchanged. Otherwise it notifies its own property plus
 * any derived property that reads it, such as DomainKey, MaterialTypedId or the availability
 * images. Availability and row colours are stored as name strings and resolved by GetByName on
 * each read, so only the names go through JSON. A row is built with the site/dimension constructor
 * and then filled by chaining SetGlobalMaterialConstraint, SetAvailability or SetProductOnly, each
 * of which returns the same instance.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialConsumptionDetailPerSiteRow :
        OverwritableObjectWithListObjects,
        IMaterialsDetailPerSiteRow,
        INorrorelErrorInfo,
        IDataErrorInfo,
        IHasCustomRowColor,
        IMultiblendMaterialRowWithPriceData,
        IHasMultiblendMaterialPriceDecoration,
        IHasSiteId
    {
        private bool _materialAvailabilityEnabled;
        private string _materialAvailabilityName;
        private bool _isFromAvailabilityOverlay;
        private bool _productOnlyMaterial;
        private int _materialId;
        private string _materialTypeName;
        private int _siteId;
        private string _site;
        private int _dimensionId;
        private string _dimension;
        private double? _visualAveragePrice;
        private double? _visualPrice;
        private bool _isPriceOverlay;
        private bool _isPriceDefault;
        private bool _isPriceReadOnly;
        private int? _ingredientPriceSiteId;
        private int? _ingredientPriceCustomerId;
        private string _ingredientPriceSite;
        private string _ingredientPriceCustomer;
        private bool _isIngredient;
        private bool _isRecipeBase;
        private bool _isRecipe;
        private bool _isProduct;
        private double? _visualConsumption;
        private double? _visualProductConsumption;
        private double? _visualProductConsumptionDiff;
        private double? _visualPreviousSolutionConsumption;
        private bool _use;
        private double? _visualMinimum;
        private double? _visualMaximum;
        private double? _visualCostPerUnit;
        private double? _visualFrom;
        private double? _visualTill;
        private string _error;
        private string _rowColorName;
        private string _alternateRowColorName;

        /// <summary>
        /// Parameterless constructor for JSON. Every field keeps its default, so DimensionId is 0
        /// and DomainKey takes its three-part form until the properties are set.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialConsumptionDetailPerSiteRow()
        {
        }

        /// <summary>
        /// Takes the site's id and description, and the dimension's id, description and sequence
        /// when a dimension is given. The site must not be null because its Id is read directly.
        /// With no dimension, DimensionId is 0, Dimension stays null and dimensionSequence is
        /// ignored, so DimensionSequence stays 0. Material identity is not set here;
        /// SetGlobalMaterialConstraint supplies it.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionDetailPerSiteRow(ListSite site, ListDimension dimension,
            int dimensionSequence)
        {
            SiteId = site.Id;
            Site = site.DescriptionOrNoDescription;
            if (dimension == null)
            {
                DimensionId = 0;
            }
            else
            {
                DimensionId = dimension.Id;
                Dimension = dimension.DescriptionOrNoDescription;
                DimensionSequence = dimensionSequence;
            }
        }

        /// <summary>
        /// Builds the row key from material id, material type name and site, and adds DimensionId
        /// only when it is non-zero, so 0 means no dimension. For example, site 3 with dimension 0
        /// uses the three-argument CreateDomainKey overload, while site 3 with dimension 5 uses the
        /// four-argument one. The setters of all four inputs raise DomainKey.
        /// </summary>
        public string DomainKey
        {
            get
            {
                return this.DimensionId == 0
                    ? CreateDomainKey(this.MaterialTypedId.Id, this.MaterialTypedId.DomainTypeName, this.SiteId)
                    : CreateDomainKey(this.MaterialTypedId.Id, this.MaterialTypedId.DomainTypeName, this.SiteId,
                        this.DimensionId);
            }
        }

        #region availability
        /// <summary>
        /// Both AvailabilityImage and MaterialAvailabilityImage are computed from this flag on
        /// every read, so both are notified when it changes.
        /// </summary>
        public bool MaterialAvailabilityEnabled
        {
            get { return _materialAvailabilityEnabled; }
            set
            {
                if (_materialAvailabilityEnabled == value) return;
                _materialAvailabilityEnabled = value;
                NotifyOfPropertyChange("AvailabilityImage");
                NotifyOfPropertyChange("MaterialAvailabilityImage");
                NotifyOfPropertyChange("MaterialAvailabilityEnabled");
            }
        }

        public string MaterialAvailabilityName
        {
            get { return _materialAvailabilityName; }
            set
            {
                // The comparison ignores case, so a name that differs only in letter case is not
                // stored and raises nothing.
                if (String.Equals(_materialAvailabilityName, value, StringComparison.OrdinalIgnoreCase)) return;
                _materialAvailabilityName = value;
                // MaterialAvailability, both images and StatusTooltip are all derived from this
                // name, so each is notified here.
                NotifyOfPropertyChange("MaterialAvailability");
                NotifyOfPropertyChange("AvailabilityImage");
                NotifyOfPropertyChange("MaterialAvailabilityImage");
                NotifyOfPropertyChange("StatusTooltip");
                NotifyOfPropertyChange("MaterialAvailabilityName");
            }
        }

        /// <summary>
        /// This flag drives the tooltip text and decides whether MaterialAvailabilityImage shows
        /// its yellow circle overlay.
        /// </summary>
        public bool IsFromAvailabilityOverlay
        {
            get { return _isFromAvailabilityOverlay; }
            set
            {
                if (_isFromAvailabilityOverlay == value) return;
                _isFromAvailabilityOverlay = value;
                NotifyOfPropertyChange("StatusTooltip");
                NotifyOfPropertyChange("MaterialAvailabilityImage");
                NotifyOfPropertyChange("IsFromAvailabilityOverlay");
            }
        }

        /// <summary>
        /// Resolves the stored name through GetByName on each read and writes back only the name,
        /// so assigning null clears the name. With this property ignored by JSON,
        /// MaterialAvailabilityName is the serialized form.
        /// </summary>
        [JsonIgnore]
        public BestmixMaterialAvailability MaterialAvailability
        {
            get { return BestmixMaterialAvailability.GetByName(MaterialAvailabilityName); }
            set
            {
                // Compares against the currently resolved value, so assigning the same
                // availability again raises no change.
                if (Equals(MaterialAvailability, value)) return;
                MaterialAvailabilityName = value?.Name;
                NotifyOfPropertyChange("MaterialAvailability");
            }
        }

        [JsonIgnore]
        public NorrorelImage AvailabilityImage
            => MaterialRowAvailabilityHelper.GetMaterialAvailabilityImage(MaterialAvailabilityEnabled,
                MaterialAvailabilityName);

        [JsonIgnore]
        public NorrorelTranslateToken StatusTooltip
            => MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(MaterialAvailabilityName,
                IsFromAvailabilityOverlay);

        /// <summary>
        /// Creates a new ImageWithConditionalOverlay on every read. It pairs AvailabilityImage with
        /// a yellow circle that IsFromAvailabilityOverlay switches on, using the same tooltip as
        /// StatusTooltip.
        /// </summary>
        [JsonIgnore]
        public IHasBaseImageWithConditionalOverlay MaterialAvailabilityImage
            => new ImageWithConditionalOverlay(AvailabilityImage, NorrorelImage.Circle_Yellow,
                MaterialRowAvailabilityHelper.GetAvailabilityStatusTooltip(MaterialAvailabilityName,
                    IsFromAvailabilityOverlay), IsFromAvailabilityOverlay);
        #endregion

        /// <summary>
        /// Marks the row as product-only: sets the flag, switches both row colours to the
        /// product-only pair and clears Use. Returns this so the call can be chained after
        /// construction.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionDetailPerSiteRow SetProductOnly()
        {
            ProductOnlyMaterial = true;
            RowColor = BestmixColor.ProductOnlyMaterial;
            AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
            Use = false;
            return this;
        }

        public bool ProductOnlyMaterial
        {
            get { return _productOnlyMaterial; }
            set
            {
                if (_productOnlyMaterial == value) return;
                _productOnlyMaterial = value;
                NotifyOfPropertyChange("ProductOnlyMaterial");
            }
        }

        #region DP protected

        /// <summary>
        /// DomainKeyField numbers 1 to 4 order material id, type name, site and dimension, matching
        /// the argument order DomainKey passes to CreateDomainKey.
        /// </summary>
        [DomainKeyField(1)]
        public int MaterialId
        {
            get { return _materialId; }
            set
            {
                if (_materialId == value) return;
                _materialId = value;
                // MaterialTypedId and DomainKey are computed from this id, so they are notified
                // along with it.
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialId");
            }
        }

        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                if (String.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _materialTypeName = value;
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        /// <summary>
        /// Resolved from MaterialTypeName on each read and excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Combines MaterialTypeName and MaterialId on each read; DomainKey and ToString both read
        /// it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        [DomainKeyField(3)]
        public int SiteId
        {
            get { return _siteId; }
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SiteId");
            }
        }

        public string Site
        {
            get { return _site; }
            set
            {
                if (String.Equals(_site, value, StringComparison.OrdinalIgnoreCase)) return;
                _site = value;
                NotifyOfPropertyChange("Site");
            }
        }

        [DomainKeyField(4)]
        public int DimensionId
        {
            get { return _dimensionId; }
            set
            {
                if (_dimensionId == value) return;
                _dimensionId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DimensionId");
            }
        }

        public string Dimension
        {
            get { return _dimension; }
            set
            {
                if (String.Equals(_dimension, value, StringComparison.OrdinalIgnoreCase)) return;
                _dimension = value;
                NotifyOfPropertyChange("Dimension");
            }
        }

        /// <summary>
        /// Get-only, so only the site/dimension constructor sets it. It stays 0 when that
        /// constructor received no dimension.
        /// </summary>
        public int DimensionSequence { get; }

        public double? VisualAveragePrice
        {
            get { return _visualAveragePrice; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null versus a number as
                // different, so clearing an already empty value raises nothing.
                if (Nullable.Equals(_visualAveragePrice, value)) return;
                _visualAveragePrice = value;
                NotifyOfPropertyChange("VisualAveragePrice");
            }
        }
        #endregion

        #region WithPriceData
        /// <summary>
        /// Copies price data and its source from a project material; projectMaterial must not be
        /// null. Site and customer ids are copied as they are. Their names are stored as
        /// description text, which is null when the project material has no site or customer.
        /// </summary>
        public void SetPriceData(FormulaProjectMaterial projectMaterial)
        {
            this.VisualPrice = projectMaterial.VisualPrice;
            this.IsPriceOverlay = projectMaterial.IsPriceOverlay;
            this.IsPriceDefault = projectMaterial.IsPriceDefault;
            this.IsPriceReadOnly = projectMaterial.IsPriceReadOnly;
            this.IngredientPriceSiteId = projectMaterial.IngredientPriceSiteId;
            this.IngredientPriceCustomerId = projectMaterial.IngredientPriceCustomerId;
            this.IngredientPriceSite = projectMaterial.IngredientPriceSite?.DescriptionOrNoDescription;
            this.IngredientPriceCustomer = projectMaterial.IngredientPriceCustomer?.DescriptionOrNoDescription;
        }

        public double? VisualPrice
        {
            get { return _visualPrice; }
            set
            {
                if (Nullable.Equals(_visualPrice, value)) return;
                _visualPrice = value;
                NotifyOfPropertyChange("VisualPrice");
            }
        }

        public bool IsPriceOverlay
        {
            get { return _isPriceOverlay; }
            set
            {
                if (_isPriceOverlay == value) return;
                _isPriceOverlay = value;
                NotifyOfPropertyChange("IsPriceOverlay");
            }
        }

        public bool IsPriceDefault
        {
            get { return _isPriceDefault; }
            set
            {
                if (_isPriceDefault == value) return;
                _isPriceDefault = value;
                NotifyOfPropertyChange("IsPriceDefault");
            }
        }
        
        public bool IsPriceReadOnly
        {
            get { return _isPriceReadOnly; }
            set
            {
                if (_isPriceReadOnly == value) return;
                _isPriceReadOnly = value;
                NotifyOfPropertyChange("IsPriceReadOnly");
            }
        }

        public int? IngredientPriceSiteId
        {
            get { return _ingredientPriceSiteId; }
            set
            {
                // Lifted int? comparison: null equals null, and null differs from any number, so
                // going to or from null always notifies.
                if (_ingredientPriceSiteId == value) return;
                _ingredientPriceSiteId = value;
                NotifyOfPropertyChange("IngredientPriceSiteId");
            }
        }

        public int? IngredientPriceCustomerId
        {
            get { return _ingredientPriceCustomerId; }
            set
            {
                if (_ingredientPriceCustomerId == value) return;
                _ingredientPriceCustomerId = value;
                NotifyOfPropertyChange("IngredientPriceCustomerId");
            }
        }

        public string IngredientPriceSite
        {
            get { return _ingredientPriceSite; }
            set
            {
                if (String.Equals(_ingredientPriceSite, value, StringComparison.OrdinalIgnoreCase)) return;
                _ingredientPriceSite = value;
                NotifyOfPropertyChange("IngredientPriceSite");
            }
        }

        public string IngredientPriceCustomer
        {
            get { return _ingredientPriceCustomer; }
            set
            {
                if (String.Equals(_ingredientPriceCustomer, value, StringComparison.OrdinalIgnoreCase)) return;
                _ingredientPriceCustomer = value;
                NotifyOfPropertyChange("IngredientPriceCustomer");
            }
        }
        #endregion

        #region WithConsumptionData
        /// <summary>
        /// Fills the row's material identity, use flag, consumption, limits and cost range from a
        /// global material constraint. It also derives the four type flags from the constraint's
        /// type name, then returns this for chaining. A null argument throws ArgumentNullException.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionDetailPerSiteRow
            SetGlobalMaterialConstraint<T>(T materialConstraint)
            where T :
            IHasMaterialTypeName,
            IHasConsumption, IVisualProductConsumption,
            IHasUseMinMaxLowerUpperLimit, IHasSite,
            IHasVisualMinMax, IHasRestrictionSensitivity, IHasLowerUpperPrice,
            IHasVisualSumExtrema

        {
            if (materialConstraint == null) throw new ArgumentNullException(nameof(materialConstraint));
            // The argument must also implement IHasId, which the generic constraints do not
            // require; otherwise this cast throws InvalidCastException.
            MaterialId = ((IHasId)materialConstraint).Id;
            MaterialTypeName = materialConstraint.MaterialTypeName;

            Use = materialConstraint.Use;
            // Goes through SetConsumptionValues so the stored product difference is recomputed
            // together with the three consumption values.
            SetConsumptionValues(materialConstraint.VisualConsumption,
                materialConstraint.VisualProductConsumption, materialConstraint.VisualPreviousSolutionConsumption);
            VisualMinimum = materialConstraint.VisualMinimum;
            VisualMaximum = materialConstraint.VisualMaximum;
            // The constraint's cost fields map onto differently named row properties:
            // VisualCostUnit to VisualCostPerUnit, VisualCostFrom to VisualFrom and VisualCostTill
            // to VisualTill.
            VisualCostPerUnit = materialConstraint.VisualCostUnit;
            VisualFrom = materialConstraint.VisualCostFrom;
            VisualTill = materialConstraint.VisualCostTill;

            // DomainTypeHelper recomputes each flag from the type name here. Setting
            // MaterialTypeName directly elsewhere leaves these flags unchanged.
            IsIngredient = DomainTypeHelper.IsIngredient(materialConstraint.MaterialTypeName);
            IsRecipeBase = DomainTypeHelper.IsRecipeBase(materialConstraint.MaterialTypeName);
            IsRecipe = DomainTypeHelper.IsRecipe(materialConstraint.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(materialConstraint.MaterialTypeName);
            return this;
        }

        /// <summary>
        /// Sets the three consumption values and recomputes the stored product difference as
        /// consumption minus product consumption. For example, 12.5 and 10 give 2.5, while a null
        /// consumption with product 10 gives null through lifted subtraction. When product
        /// consumption is null, the previous difference is left as it was rather than cleared.
        /// </summary>
        void SetConsumptionValues(double? visualConsumption, double? visualProductConsumption,
            double? visualPreviousConsumption)
        {
            VisualConsumption = visualConsumption;
            VisualProductConsumption = visualProductConsumption;
            VisualPreviousSolutionConsumption = visualPreviousConsumption;
            if (VisualProductConsumption != null)
                VisualProductConsumptionDiff = VisualConsumption - VisualProductConsumption;
        }

        public bool IsIngredient
        {
            get { return _isIngredient; }
            set
            {
                if (_isIngredient == value) return;
                _isIngredient = value;
                NotifyOfPropertyChange("IsIngredient");
            }
        }

        public bool IsRecipeBase
        {
            get { return _isRecipeBase; }
            set
            {
                if (_isRecipeBase == value) return;
                _isRecipeBase = value;
                NotifyOfPropertyChange("IsRecipeBase");
            }
        }

        public bool IsRecipe
        {
            get { return _isRecipe; }
            set
            {
                if (_isRecipe == value) return;
                _isRecipe = value;
                NotifyOfPropertyChange("IsRecipe");
            }
        }

        public bool IsProduct
        {
            get { return _isProduct; }
            set
            {
                if (_isProduct == value) return;
                _isProduct = value;
                NotifyOfPropertyChange("IsProduct");
            }
        }
        
        public double? VisualConsumption
        {
            get { return _visualConsumption; }
            set
            {
                if (Nullable.Equals(_visualConsumption, value)) return;
                _visualConsumption = value;
                // VisualConsumptionDiff is computed from this value, so it is notified too.
                // VisualProductConsumptionDiff is stored rather than derived, so only
                // SetConsumptionValues refreshes it.
                NotifyOfPropertyChange("VisualConsumptionDiff");
                NotifyOfPropertyChange("VisualConsumption");
            }
        }

        public double? VisualProductConsumption
        {
            get { return _visualProductConsumption; }
            set
            {
                if (Nullable.Equals(_visualProductConsumption, value)) return;
                _visualProductConsumption = value;
                NotifyOfPropertyChange("VisualProductConsumption");
            }
        }

        /// <summary>
        /// Stored difference written by SetConsumptionValues. Setting VisualConsumption or
        /// VisualProductConsumption directly does not refresh it.
        /// </summary>
        public double? VisualProductConsumptionDiff
        {
            get { return _visualProductConsumptionDiff; }
            set
            {
                if (Nullable.Equals(_visualProductConsumptionDiff, value)) return;
                _visualProductConsumptionDiff = value;
                NotifyOfPropertyChange("VisualProductConsumptionDiff");
            }
        }

        public double? VisualPreviousSolutionConsumption
        {
            get { return _visualPreviousSolutionConsumption; }
            set
            {
                if (Nullable.Equals(_visualPreviousSolutionConsumption, value)) return;
                _visualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange("VisualConsumptionDiff");
                NotifyOfPropertyChange("VisualPreviousSolutionConsumption");
            }
        }

        /// <summary>
        /// Computed on each read as current consumption minus previous-solution consumption, and
        /// null when either is missing. For example, 8 and 5 give 3, while 8 and null give null. It
        /// has no field of its own, so both input setters raise its change notification.
        /// </summary>
        public double? VisualConsumptionDiff
        {
            get
            {
                var conValue = VisualConsumption;
                var conValuePrevious = VisualPreviousSolutionConsumption;
                if (conValue == null || conValuePrevious == null) return null;
                return conValue - conValuePrevious;
            }
        }
        #endregion


        /// <summary>
        /// Refreshes only Use, VisualMinimum and VisualMaximum from a constraint, leaving identity,
        /// consumption, cost and type flags untouched. A null constraint is ignored without error.
        /// </summary>
        public void UpdateGlobalMaterialConstraint<T>(T materialConstraint)
            where T :
            IHasUseMinMaxLowerUpperLimit,
            IHasVisualMinMax
        {
            if (materialConstraint != null)
            {
                Use = materialConstraint.Use;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
            }
        }

        /// <summary>
        /// Sets the enabled flag, the availability and the overlay flag in that order, each raising
        /// its own notifications, and returns this for chaining.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionDetailPerSiteRow SetAvailability(bool availabilityEnabled,
            BestmixMaterialAvailability availability, bool isfromOverlay)
        {
            MaterialAvailabilityEnabled = availabilityEnabled;
            MaterialAvailability = availability;
            IsFromAvailabilityOverlay = isfromOverlay;
            return this;
        }

        public bool Use
        {
            get { return _use; }
            set
            {
                if (_use == value) return;
                _use = value;
                NotifyOfPropertyChange("Use");
            }
        }

        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set
            {
                if (Nullable.Equals(_visualMinimum, value)) return;
                _visualMinimum = value;
                NotifyOfPropertyChange("VisualMinimum");
            }
        }

        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set
            {
                if (Nullable.Equals(_visualMaximum, value)) return;
                _visualMaximum = value;
                NotifyOfPropertyChange("VisualMaximum");
            }
        }

        public double? VisualCostPerUnit
        {
            get { return _visualCostPerUnit; }
            set
            {
                if (Nullable.Equals(_visualCostPerUnit, value)) return;
                _visualCostPerUnit = value;
                NotifyOfPropertyChange("VisualCostPerUnit");
            }
        }

        public double? VisualFrom
        {
            get { return _visualFrom; }
            set
            {
                if (Nullable.Equals(_visualFrom, value)) return;
                _visualFrom = value;
                NotifyOfPropertyChange("VisualFrom");
            }
        }

        public double? VisualTill
        {
            get { return _visualTill; }
            set
            {
                if (Nullable.Equals(_visualTill, value)) return;
                _visualTill = value;
                NotifyOfPropertyChange("VisualTill");
            }
        }

        #region INorrorelErrorInfo
        /// <summary>
        /// Row-level error text, excluded from JSON. Because the comparison ignores case, a message
        /// that differs only in letter case is not stored.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get { return _error; }
            set
            {
                if (String.Equals(_error, value, StringComparison.OrdinalIgnoreCase)) return;
                _error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        /// <summary>
        /// Returns null for every column name, so IDataErrorInfo reports no per-column errors and
        /// only Error carries a message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text as Error; message must not be null because its value
        /// is read directly.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// Stored name behind RowColor. RowColor is resolved from this name on each read, so both
        /// are notified when it changes.
        /// </summary>
        public string RowColorName
        {
            get { return _rowColorName; }
            set
            {
                if (String.Equals(_rowColorName, value, StringComparison.OrdinalIgnoreCase)) return;
                _rowColorName = value;
                NotifyOfPropertyChange("RowColor");
                NotifyOfPropertyChange("RowColorName");
            }
        }

        /// <summary>
        /// Resolved through NorrorelColor.GetByName on each read and written back as its name only,
        /// so assigning null clears it. SetProductOnly assigns the product-only colour here.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return NorrorelColor.GetByName(RowColorName); }
            set
            {
                if (Equals(RowColor, value)) return;
                RowColorName = value?.Name;
                NotifyOfPropertyChange("RowColor");
            }
        }

        public string AlternateRowColorName
        {
            get { return _alternateRowColorName; }
            set
            {
                if (String.Equals(_alternateRowColorName, value, StringComparison.OrdinalIgnoreCase)) return;
                _alternateRowColorName = value;
                NotifyOfPropertyChange("AlternateRowColor");
                NotifyOfPropertyChange("AlternateRowColorName");
            }
        }

        /// <summary>
        /// Uses the same name-backed pattern as RowColor, storing the alternate row colour through
        /// AlternateRowColorName.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return NorrorelColor.GetByName(AlternateRowColorName); }
            set
            {
                if (Equals(AlternateRowColor, value)) return;
                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange("AlternateRowColor");
            }
        }

        #endregion

        /// <summary>
        /// Combines the typed material id with the site description, giving text such as the typed
        /// id followed by " - " and the site name.
        /// </summary>
        public override string ToString()
        {
            return $"{MaterialTypedId} - {Site}";
        }
    }
}
