/*
 * Models a production order as a bindable domain object. It holds header data (template, product
 * master, product version, site and approval), composition and constraint collections, quantities,
 * optimization settings, parameter values and report data. Nearly every writable property keeps a
 * backing field, returns early when the value is unchanged, and raises change notifications for
 * itself and for each read-only property computed from it. Read-only properties turn stored ids
 * into list objects through the base GetListObject on each read. Report-facing members read from
 * an assigned ReportData and from ParameterValues filtered by the report id lists. The constructor
 * creates the collections, and ClearCollections empties them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.NorrorelEnums;
using ListObject = Norrorel.Framework.ListObjects.ListObject;
using Norrorel.Framework.DomainObjects.System;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Procision
{
    /// <summary>
    /// Most interface members are met by public members of the same name. A few are implemented
    /// explicitly near the end: the declaration settings, parameter values, report data and
    /// original JSON forward to public or base members, while the IHasCustomerId view returns a
    /// fixed -1 instead of the product master's customer.
    /// </summary>
    public sealed class ProductionOrder : DomainObjectWithCodeDescFolder, IProductionOrderRow, IHasReportData, IHasCustomerId, IUsesClientSideBusinessLogic, IHasDeclarationSettings, IHasDomainSubType<BestmixProductionOrderSubType>, IHasAnalysis, IHasProductionOrderQuantities, IHasInputResultOnTopParameters, IMaterial, IHasCustomerCheck
    {
        private int _templateId;
        private int _poNumber;
        private string _domainSubTypeName;
        private int _productMasterId;
        private int _siteId;
        private int _productId;
        private bool _isInclude;
        private bool _hasIncludedProductionOrders;
        private DateTime? _approvedOn;
        private string _approvedBy;
        private bool _withRejectedMaterials;
        private string _memo;
        private int? _ingredientPricelistId;
        private int? _currencyId;
        private double? _totalPrice;
        private double? _totalPriceOnProduct;
        private double? _productPriceOnProduct;
        private int? _productionLineId;
        private AnalysisValueCollection _productionOrderAnalysis;
        private ProductionOrderLotOverlayAnalysisCollection _productionOrderLotOverlayAnalysis;
        private CompositionValueCollection _productionOrderIncludeComposition;
        private CompositionValueCollection _productionOrderLotComposition;
        private MaterialConstraintCollection _productionOrderLotConstraints;
        private MaterialConstraintCollection _productionOrderMaterialConstraints;
        private MaterialConstraintCollection _productionOrderAddedMaterialConstraints;
        private NutrientConstraintCollection _productionOrderNutrientConstraints;
        private ProductionOrderOptimizationInfoCollection _productionOrderOptimizationInfo;
        private ExternalMaterialConstraintCollection _productionOrderExternalMaterialConstraints;
        private InternalMaterialConstraintCollection _productionOrderInternalMaterialConstraints;
        private ConsolidatedMaterialConstraintCollection _productionOrderConsolidatedMaterialConstraints;
        private ListIngredientsSettings _productionOrderListIngredientsSettings;
        private RecipeDeclarationSettings _productionOrderRecipeDeclarationSettings;
        private DateTime? _productionDate;
        private double? _productEvaporationFactor;
        private double? _basalQuantity;
        private double? _visualBasalQuantity;
        private double? _ingoingQuantity;
        private double? _visualIngoingQuantity;
        private double? _quantity;
        private double? _visualQuantity;
        private double? _visualAllocatedQuantity;
        private int? _nrOfBatches;
        private int? _duration;
        private double? _visualBatchWeight;
        private string _internalReference;
        private bool _isArchived;
        private string _optimizationStatusName;
        private bool _isExported;
        private int? _sequence;
        private ParameterValueCollection _parameters;
        private string _optimizationTypeName;
        private double? _allowedDeviation;
        private ProductionOrderInitializationPhaseTracker _initializationPhase;
        private double? _dryMatterValue;
        private int? _referenceNutrientId;
        private double? _referenceNutrientValue;
        private double? _visualReferenceNutrientValue;
        private int? _unitSystemId;
        private double? _density;
        private double? _visualDensity;
        private int? _reportCustomerId;
        /// <summary>
        /// Each of these four id lists selects which entries of ParameterValues appear in one of
        /// the report parameter lists further down. The constructor creates them empty, so the
        /// report filters can call Contains on them without a null check.
        /// </summary>
        private List<int> _reportParameterIds;
        private List<int> _reportInputParameterIds;
        private List<int> _reportResultParameterIds;
        private List<int> _reportParameterOnTopIds;
        private NutrientConstraintForSameTypeCollection _analysisConstraintsOnProduct;
        private int? _equationId;
        /// <summary>
        /// Factory delegate supplied from outside. ScriptLotComposition invokes it on every read,
        /// so the composition it returns is not cached on this object.
        /// </summary>
        private Func<ScriptProductionOrderLotComposition> _getScriptLotComposition;
        private string _reasonForChange;

        /// <summary>
        /// Creates every collection, settings object and report id list, so ClearCollections and
        /// the report filters can call members on them without null checks. Each assignment goes
        /// through its property setter, and the old value is null, so the setter's change
        /// notification is raised during construction.
        /// </summary>
        public ProductionOrder()
        {
            ReportParameterIds = new List<int>();
            ReportParameterOnTopIds = new List<int>();

            ReportInputParameterIds = new List<int>();
            ReportResultParameterIds = new List<int>();
            ParameterValues = new ParameterValueCollection();

            ProductionOrderAnalysis = new AnalysisValueCollection();
            ProductionOrderLotOverlayAnalysis = new ProductionOrderLotOverlayAnalysisCollection();

            ProductionOrderIncludeComposition = new CompositionValueCollection();
            ProductionOrderLotComposition = new CompositionValueCollection();
            ProductionOrderLotConstraints = new MaterialConstraintCollection();
            ProductionOrderMaterialConstraints = new MaterialConstraintCollection();
            ProductionOrderAddedMaterialConstraints = new MaterialConstraintCollection();
            ProductionOrderNutrientConstraints = new NutrientConstraintCollection();
            ProductionOrderOptimizationInfos = new ProductionOrderOptimizationInfoCollection();
            ProductionOrderExternalMaterialConstraints = new ExternalMaterialConstraintCollection();
            ProductionOrderInternalMaterialConstraints = new InternalMaterialConstraintCollection();
            ProductionOrderConsolidatedMaterialConstraints = new ConsolidatedMaterialConstraintCollection();
            ProductionOrderListIngredientsSettings = new ListIngredientsSettings();
            ProductionOrderRecipeDeclarationSettings = new RecipeDeclarationSettings();
        }

        /// <summary>
        /// Empties the report id lists and the analysis, composition, constraint, optimization info
        /// and declaration settings objects in place. The same instances are kept, so no setter in
        /// this class runs and no property change is raised from here. Any code already holding one
        /// of these collections sees it emptied.
        /// </summary>
        public void ClearCollections()
        {
            ReportParameterIds.Clear();
            ReportParameterOnTopIds.Clear();
            ReportInputParameterIds.Clear();
            ReportResultParameterIds.Clear();

            ProductionOrderAnalysis.Clear();
            ProductionOrderIncludeComposition.Clear();
            ProductionOrderLotComposition.Clear();
            ProductionOrderLotConstraints.Clear();
            ProductionOrderMaterialConstraints.Clear();
            ProductionOrderAddedMaterialConstraints.Clear();
            ProductionOrderNutrientConstraints.Clear();
            ProductionOrderOptimizationInfos.Clear();
            ProductionOrderExternalMaterialConstraints.Clear();
            ProductionOrderInternalMaterialConstraints.Clear();
            ProductionOrderConsolidatedMaterialConstraints.Clear();
            ProductionOrderListIngredientsSettings.Clear();
            ProductionOrderRecipeDeclarationSettings.Clear();
        }

        [Newtonsoft.Json.JsonIgnore]
        public int? DisplayVersion => Version;

        /// <summary>
        /// Depends only on Code, which is defined in the base class, so this key follows any change
        /// of Code.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Combines folder, template and site. The TemplateId and SiteId setters raise this
        /// property's change notification; FolderId is handled by the base class.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, TemplateId, SiteId);

        #region Properties

        /* Header */

        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        public int TemplateId
        {
            get => _templateId;
            set
            {
                // Returning early on an unchanged value is the guard the setters in this class
                // use. It keeps bindings from refreshing, and dependent properties from being
                // re-read, when nothing changed.
                if (_templateId == value) return;
                _templateId = value;
                // SecurityKey and ProductionOrderTemplate are both computed from TemplateId, so
                // listeners are told that those values changed too.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(ProductionOrderTemplate));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolves TemplateId to its list object on each read; nothing is cached, so a new
        /// template id is picked up at once.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        [OverviewField(11, nameof(DescriptionOrNoDescription))]
        public ListProductionOrderTemplate ProductionOrderTemplate =>
            GetListObject<ListProductionOrderTemplate>(TemplateId);

        /// <summary>
        /// Fixed to the production order domain type's name, independent of any instance state.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string MaterialTypeName => BestmixDomainType.ProductionOrder.Name;

        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_PONumber))]
        [AlwaysAvailableField]
        [OverviewField(12)]
        public int PONumber
        {
            get => _poNumber;
            set
            {
                // A plain stored number. Its setter announces only itself, because no computed
                // member here reads it.
                if (_poNumber == value) return;
                _poNumber = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // assigning null over null or the same text does nothing.
                if (string.Equals(_domainSubTypeName, value)) return;
                _domainSubTypeName = value;
                // DomainSubType and AllowMultilevel are both computed from this name, so both are
                // announced whenever it changes.
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(AllowMultilevel));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up by name on every read. Only the string is stored, and the EnumNameField
        /// attribute on DomainSubTypeName points at this property.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType =>
            NorrorelDomainSubType.GetByName(DomainSubTypeName);

        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Product))]
        [RequiredField]
        [DatabaseField]
        public int ProductMasterId
        {
            get => _productMasterId;
            set
            {
                if (_productMasterId == value) return;
                _productMasterId = value;
                // Every member that reads ProductMaster is announced here: code, descriptions, the
                // customer chain, the snapshot and display strings, and the extended descriptions.
                // Each of them resolves the master again when read.
                NotifyOfPropertyChange(nameof(ProductMaster));
                NotifyOfPropertyChange(nameof(ProductCode));
                NotifyOfPropertyChange(nameof(ProductDescription));
                NotifyOfPropertyChange(nameof(ProductDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(CustomerId));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(SnapshotDisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ProductExtendedDescription));
                NotifyOfPropertyChange(nameof(ProductExtendedDescriptionOrNoDescription));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolved from ProductMasterId on each read. ProductCode, the descriptions and CustomerId
        /// all go through this lookup.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Product))]
        public ListProductMaster ProductMaster =>
            GetListObject<ListProductMaster>(ProductMasterId);

        /// <summary>
        /// Null when no product master resolves, because of the null-conditional access.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_ProductCode))]
        [OverviewField(13)]
        [LookupEditField(10)]
        [Newtonsoft.Json.JsonIgnore]
        public string ProductCode => ProductMaster?.Code;

        [Newtonsoft.Json.JsonIgnore]
        public IMultiLanguageTextRead ProductDescription => ProductMaster?.Description;

        /// <summary>
        /// A new decorator is created on every read, even around a null description, so this
        /// property itself is never null.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_ProductDescription))]
        [OverviewField(14)]
        [LookupEditField(11)]
        [Newtonsoft.Json.JsonIgnore]
        public IMultiLanguageTextRead ProductDescriptionOrNoDescription =>
            new MultiLanguageTextNoDescriptionDecorator(ProductDescription);

        [DatabaseField]
        [RequiredField]
        [FieldToken(nameof(BestmixToken.Field_ProductSite))]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                // SecurityKey includes the site, and Site, SiteDescription and
                // SnapshotDisplayValue read it, so all of them are announced along with SiteId.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteDescription));
                NotifyOfPropertyChange(nameof(SnapshotDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ProductSite))]
        [OverviewField(16, nameof(DescriptionOrNoDescription))]
        [LookupEditField(12, nameof(DescriptionOrNoDescription))]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        /// <summary>
        /// Null when the site does not resolve. The ListviewField attribute uses it for grouping by
        /// names.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ListviewField(11, ListViewFormatSetting.GroupNames)]
        public string SiteDescription => Site?.DescriptionOrNoDescription;

        /// <summary>
        /// -1 stands for "no customer". It is returned when ProductMaster does not resolve, and
        /// whenever the lookup chain yields null. Customer and SnapshotDisplayValue test for this
        /// -1.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int CustomerId => ProductMaster?.CustomerId ?? -1;

        /// <summary>
        /// Maps the -1 sentinel straight to null, so no lookup is attempted for it. For example,
        /// CustomerId 42 resolves through GetListObject, and -1 gives null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ProductCustomer))]
        [OverviewField(17, nameof(DescriptionOrNoDescription))]
        [LookupEditField(13, nameof(DescriptionOrNoDescription))]
        public ListCustomer Customer => CustomerId == -1 ? null : GetListObject<ListCustomer>(CustomerId);

        [Newtonsoft.Json.JsonIgnore]
        public string CustomerDescription => Customer?.DescriptionOrNoDescription;

        /// <summary>
        /// Carries the version field token and identifies the ListProduct whose Version feeds
        /// ProductVersion and VersionAbbreviation. ProductMasterId names the product master.
        /// </summary>
        [DatabaseField]
        [RequiredField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Version))]
        public int ProductId
        {
            get => _productId;
            set
            {
                if (_productId == value) return;
                _productId = value;
                // Each of these members reads Product, directly or through ProductVersion, so
                // changing the product id invalidates all of them.
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(SnapshotDisplayValue));
                NotifyOfPropertyChange(nameof(NutrientControlDisplayValue));
                NotifyOfPropertyChange(nameof(ProductCustomerForReport));
                NotifyOfPropertyChange(nameof(ProductVersion));
                NotifyOfPropertyChange(nameof(VersionAbbreviation));
                NotifyOfPropertyChange(nameof(ProductEvaporationPercentage));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Version))]
        public ListProduct Product => GetListObject<ListProduct>(ProductId);

        [DatabaseField]
        [AlwaysAvailableField]
        public bool IsInclude
        {
            get => _isInclude;
            set
            {
                if (_isInclude == value) return;
                _isInclude = value;
                // IsMain is the negation of this flag, and NutrientControlDisplayValue adds a
                // prefix only for main orders, so both must refresh.
                NotifyOfPropertyChange(nameof(IsMain));
                NotifyOfPropertyChange(nameof(NutrientControlDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Has no field of its own; it is always the opposite of IsInclude.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsMain => !IsInclude;

        /// <summary>
        /// True only when the stored subtype name equals the all-levels optimization name. The
        /// string == compares values ordinally, and a null name gives false.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool AllowMultilevel => DomainSubTypeName == BestmixProductionOrderSubType.AllLevelsOptimization.Name;

        /// <summary>
        /// Unlike most flags here it has no DatabaseField attribute, so it is set in memory rather
        /// than stored with the order.
        /// </summary>
        public bool HasIncludedProductionOrders
        {
            get => _hasIncludedProductionOrders;
            set
            {
                if (_hasIncludedProductionOrders == value) return;
                _hasIncludedProductionOrders = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_ApprovedOn))]
        public DateTime? ApprovedOn
        {
            get => _approvedOn;
            set
            {
                // Approval is held only by this timestamp. A non-null value makes IsApproved and
                // DeleteRelationsAreOverruled true, so both are announced.
                if (_approvedOn == value) return;
                _approvedOn = value;
                NotifyOfPropertyChange(nameof(IsApproved));
                NotifyOfPropertyChange(nameof(DeleteRelationsAreOverruled));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Derived from ApprovedOn; there is no separate approved flag to keep in step.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [OverviewField(20)]
        [FieldToken(nameof(BestmixToken.Field_Approved))]
        public bool IsApproved => ApprovedOn != null;

        /// <summary>
        /// Stored on its own; nothing in this class sets or clears it together with ApprovedOn.
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ApprovedBy))]
        public string ApprovedBy
        {
            get => _approvedBy;
            set
            {
                if (string.Equals(_approvedBy, value)) return;
                _approvedBy = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Follows IsApproved, so an approved order reports that delete relations are overruled.
        /// CustomDeleteMessage below supplies the token for that case.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool DeleteRelationsAreOverruled => IsApproved;

        /// <summary>
        /// Translation token for refusing to delete an approved production order. It is fixed for
        /// every instance.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NorrorelTranslateToken CustomDeleteMessage =>
            BestmixToken.ErrMsg_ProductOrder_CannotDeleteApprovedProductionOrder;

        [DatabaseField]
        public bool WithRejectedMaterials
        {
            get => _withRejectedMaterials;
            set
            {
                if (_withRejectedMaterials == value) return;
                _withRejectedMaterials = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Memo))]
        public string Memo
        {
            get => _memo;
            set
            {
                if (string.Equals(_memo, value)) return;
                _memo = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares values, so
                // clearing an already empty id raises nothing.
                if (Nullable.Equals(_ingredientPricelistId, value)) return;
                _ingredientPricelistId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolves the price list id on each read. It carries the same field token as
        /// IngredientPricelistId.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Currency))]
        public int? CurrencyId
        {
            get => _currencyId;
            set
            {
                if (Nullable.Equals(_currencyId, value)) return;
                _currencyId = value;
                NotifyOfPropertyChange(nameof(Currency));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The currency is looked up as a ListUnit by CurrencyId.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Currency))]
        public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);

        [DatabaseField]
        public double? TotalPrice
        {
            get => _totalPrice;
            set
            {
                // The three stored prices are plain values. No member of this class derives them
                // or derives anything from them.
                if (Nullable.Equals(_totalPrice, value)) return;
                _totalPrice = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        public double? TotalPriceOnProduct
        {
            get => _totalPriceOnProduct;
            set
            {
                if (Nullable.Equals(_totalPriceOnProduct, value)) return;
                _totalPriceOnProduct = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        public double? ProductPriceOnProduct
        {
            get => _productPriceOnProduct;
            set
            {
                if (Nullable.Equals(_productPriceOnProduct, value)) return;
                _productPriceOnProduct = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Fixed to false for this type. The HistoricalProductPrice shown further down comes from
        /// ReportData.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasHistoricalPrice => false;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ProductionLine))]
        [AlwaysAvailableField]
        public int? ProductionLineId
        {
            get => _productionLineId;
            set
            {
                // ProductionLine is resolved from this id, so it is announced with it.
                if (Nullable.Equals(_productionLineId, value)) return;
                _productionLineId = value;
                NotifyOfPropertyChange(nameof(ProductionLine));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ProductionLine))]
        [OverviewField(19, nameof(DescriptionOrNoDescription))]
        public ListProductionLine ProductionLine => GetListObject<ListProductionLine>(ProductionLineId);

        /* Composition and Constraints */

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderAnalysis)]
        public AnalysisValueCollection ProductionOrderAnalysis
        {
            get => _productionOrderAnalysis;
            set
            {
                // Equals here falls back to reference equality unless the collection type
                // overrides it, so assigning the same instance is ignored. Analysis is an alias of
                // this collection and is announced as well.
                if (Equals(_productionOrderAnalysis, value)) return;
                _productionOrderAnalysis = value;
                NotifyOfPropertyChange(nameof(Analysis));
                NotifyOfPropertyChange(nameof(ProductionOrderAnalysis));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderLotOverlayAnalysis)]
        public ProductionOrderLotOverlayAnalysisCollection ProductionOrderLotOverlayAnalysis
        {
            get => _productionOrderLotOverlayAnalysis;
            set
            {
                // Replacing the overlay analysis collection raises only its own notification.
                if (Equals(_productionOrderLotOverlayAnalysis, value)) return;
                _productionOrderLotOverlayAnalysis = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapIgnore]
        public CompositionValueCollection ProductionOrderIncludeComposition
        {
            get => _productionOrderIncludeComposition;
            set
            {
                // ProductionOrderComposition joins both composition collections and
                // AnalysisBaseValue sums over that join. Replacing either collection therefore
                // invalidates both.
                if (Equals(_productionOrderIncludeComposition, value)) return;
                _productionOrderIncludeComposition = value;
                NotifyOfPropertyChange(nameof(ProductionOrderComposition));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderLotComposition)]
        public CompositionValueCollection ProductionOrderLotComposition
        {
            get => _productionOrderLotComposition;
            set
            {
                if (Equals(_productionOrderLotComposition, value)) return;
                _productionOrderLotComposition = value;
                NotifyOfPropertyChange(nameof(ProductionOrderComposition));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// A lazy concatenation with lot values first and include values after. It is re-evaluated
        /// on each enumeration, so later edits to either collection show up. An entry present in
        /// both collections is yielded twice.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IEnumerable<CompositionValue> ProductionOrderComposition =>
            ProductionOrderLotComposition.Concat(ProductionOrderIncludeComposition);

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderLotConstraints)]
        public MaterialConstraintCollection ProductionOrderLotConstraints
        {
            get => _productionOrderLotConstraints;
            set
            {
                // The constraint collections below follow one pattern: replacing the instance
                // raises only that property's notification, and changes inside a collection are
                // not reported by this class.
                if (Equals(_productionOrderLotConstraints, value)) return;
                _productionOrderLotConstraints = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderMaterialConstraints)]
        public MaterialConstraintCollection ProductionOrderMaterialConstraints
        {
            get => _productionOrderMaterialConstraints;
            set
            {
                if (Equals(_productionOrderMaterialConstraints, value)) return;
                _productionOrderMaterialConstraints = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderAddedMaterialConstraints)]
        public MaterialConstraintCollection ProductionOrderAddedMaterialConstraints
        {
            get => _productionOrderAddedMaterialConstraints;
            set
            {
                if (Equals(_productionOrderAddedMaterialConstraints, value)) return;
                _productionOrderAddedMaterialConstraints = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Yields the material constraints and then the added constraints. Union drops duplicates
        /// by MaterialConstraint's equality, so an added constraint equal to one already yielded is
        /// skipped. Like other LINQ operators it is deferred and reads the collections when
        /// enumerated.
        /// </summary>
        public IEnumerable<MaterialConstraint> ProductionOrderMaterialConstraintsWithAddedMaterialConstraints() =>
            ProductionOrderMaterialConstraints.Union(ProductionOrderAddedMaterialConstraints);

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderNutrientConstraints)]
        public NutrientConstraintCollection ProductionOrderNutrientConstraints
        {
            get => _productionOrderNutrientConstraints;
            set
            {
                if (Equals(_productionOrderNutrientConstraints, value)) return;
                _productionOrderNutrientConstraints = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderOptimizationInfos)]
        public ProductionOrderOptimizationInfoCollection ProductionOrderOptimizationInfos
        {
            get => _productionOrderOptimizationInfo;
            set
            {
                if (Equals(_productionOrderOptimizationInfo, value)) return;
                _productionOrderOptimizationInfo = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderExternalMaterialConstraints)]
        public ExternalMaterialConstraintCollection ProductionOrderExternalMaterialConstraints
        {
            get => _productionOrderExternalMaterialConstraints;
            set
            {
                if (Equals(_productionOrderExternalMaterialConstraints, value)) return;
                _productionOrderExternalMaterialConstraints = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderInternalMaterialConstraints)]
        public InternalMaterialConstraintCollection ProductionOrderInternalMaterialConstraints
        {
            get => _productionOrderInternalMaterialConstraints;
            set
            {
                if (Equals(_productionOrderInternalMaterialConstraints, value)) return;
                _productionOrderInternalMaterialConstraints = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderConsolidatedMaterialConstraints)]
        public ConsolidatedMaterialConstraintCollection ProductionOrderConsolidatedMaterialConstraints
        {
            get => _productionOrderConsolidatedMaterialConstraints;
            set
            {
                if (Equals(_productionOrderConsolidatedMaterialConstraints, value)) return;
                _productionOrderConsolidatedMaterialConstraints = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderListIngredientsSettings)]
        public ListIngredientsSettings ProductionOrderListIngredientsSettings
        {
            get => _productionOrderListIngredientsSettings;
            set
            {
                if (Equals(_productionOrderListIngredientsSettings, value)) return;
                _productionOrderListIngredientsSettings = value;
                // The explicit interface member has a qualified name that nameof cannot produce.
                // The full string is raised so that listeners bound through
                // IHasDeclarationSettings refresh as well.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasDeclarationSettings.ListIngredientsSettings");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Forwards the interface view to the public property, so both return the same instance.
        /// </summary>
        ListIngredientsSettings IHasDeclarationSettings.ListIngredientsSettings => ProductionOrderListIngredientsSettings;

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderRecipeDeclarationSettings)]
        public RecipeDeclarationSettings ProductionOrderRecipeDeclarationSettings
        {
            get => _productionOrderRecipeDeclarationSettings;
            set
            {
                if (Equals(_productionOrderRecipeDeclarationSettings, value)) return;
                _productionOrderRecipeDeclarationSettings = value;
                // Raises the qualified notification for the same reason as the list ingredients
                // settings above.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasDeclarationSettings.RecipeDeclarationSettings");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Forwards to ProductionOrderRecipeDeclarationSettings, so both views return one object.
        /// </summary>
        RecipeDeclarationSettings IHasDeclarationSettings.RecipeDeclarationSettings => ProductionOrderRecipeDeclarationSettings;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ProductionDate))]
        [AlwaysAvailableField]
        public DateTime? ProductionDate
        {
            get => _productionDate;
            set
            {
                // Both local views are computed from this stored value, so they are announced
                // along with it.
                if (Nullable.Equals(_productionDate, value)) return;
                _productionDate = value;
                NotifyOfPropertyChange(nameof(ProductionDateLocal));
                NotifyOfPropertyChange(nameof(ProductionDateLocalTime));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ProductionDate))]
        [OverviewField(18)]
        public DateTime? ProductionDateLocal
        {
            // ToLocalTime treats a value of Unspecified kind as UTC, so the stored date is read as
            // UTC. For example, 08:00 stored reads as 10:00 on a machine two hours ahead of UTC.
            get => ProductionDate?.ToLocalTime();
            set
            {
                // Compares against the current local view, then stores the UTC conversion. In the
                // same two-hours-ahead example, writing 10:00 stores 08:00. ProductionDate's
                // setter already announces this property, and the final line raises it once more.
                if (Nullable.Equals(ProductionDateLocal, value)) return;
                ProductionDate = value?.ToUniversalTime();
                NotifyOfPropertyChange();
            }
        }

        public double? ProductEvaporationFactor
        {
            get => _productEvaporationFactor;
            set
            {
                // The factor is the divisor of AnalysisBaseValue, so that value is announced when
                // the factor changes. It has no DatabaseField attribute.
                if (Nullable.Equals(_productEvaporationFactor, value)) return;
                _productEvaporationFactor = value;
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange();
            }
        }

        /* General */

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_BasalQuantity))]
        public double? BasalQuantity
        {
            get => _basalQuantity;
            set
            {
                // The stored basal quantity. VisualBasalQuantity has its own field, and nothing in
                // this class copies one into the other.
                if (Nullable.Equals(_basalQuantity, value)) return;
                _basalQuantity = value;
                NotifyOfPropertyChange();
            }
        }

        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_BasalQuantity))]
        [OverviewField(2, 15)]
        public double? VisualBasalQuantity
        {
            get => _visualBasalQuantity;
            set
            {
                // Held apart from BasalQuantity and not marked as a database field. Any conversion
                // between the two happens outside this class.
                if (Nullable.Equals(_visualBasalQuantity, value)) return;
                _visualBasalQuantity = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_IngoingQuantity))]
        public double? IngoingQuantity
        {
            get => _ingoingQuantity;
            set
            {
                // IngoingQuantity and VisualIngoingQuantity keep separate fields; neither setter
                // touches the other.
                if (Nullable.Equals(_ingoingQuantity, value)) return;
                _ingoingQuantity = value;
                NotifyOfPropertyChange();
            }
        }

        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_IngoingQuantity))]
        [OverviewField(2, 15)]
        public double? VisualIngoingQuantity
        {
            get => _visualIngoingQuantity;
            set
            {
                if (Nullable.Equals(_visualIngoingQuantity, value)) return;
                _visualIngoingQuantity = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_NetQuantity))]
        [AlwaysAvailableField]
        public double? Quantity
        {
            get => _quantity;
            set
            {
                if (Nullable.Equals(_quantity, value)) return;
                _quantity = value;
                // BatchWeight divides this stored quantity by NrOfBatches, so it must refresh.
                // VisualBatchWeight depends on VisualQuantity instead.
                NotifyOfPropertyChange(nameof(BatchWeight));
                NotifyOfPropertyChange();
            }
        }

        [FieldToken(nameof(BestmixToken.Field_NetQuantity))]
        [AlwaysAvailableField]
        [OverviewField(2, 15)]
        public double? VisualQuantity
        {
            get => _visualQuantity;
            set
            {
                if (Nullable.Equals(_visualQuantity, value)) return;
                _visualQuantity = value;
                NotifyOfPropertyChange();
                // Runs after this property's own notification and recomputes the visual batch
                // weight from the new visual quantity.
                SetVisualBatchWeight();
            }
        }
        
        /// <summary>
        /// Lifted division: a null quantity or batch count gives null. The int count is converted
        /// to double, so zero batches gives infinity (or NaN for a zero quantity) rather than an
        /// exception. For example, 12000 / 4 = 3000. The assignment goes through the property
        /// setter, so it notifies only when the result differs.
        /// </summary>
        private void SetVisualBatchWeight()
        {
            VisualBatchWeight = VisualQuantity / NrOfBatches;
        }
        
        [FieldToken(nameof(BestmixToken.Field_AllocatedQuantity))]
        public double? VisualAllocatedQuantity
        {
            get => _visualAllocatedQuantity;
            set
            {
                if (Nullable.Equals(_visualAllocatedQuantity, value)) return;
                _visualAllocatedQuantity = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Fixed to true; the composition amounts used here, such as AmountAbsolute, are absolute.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasAbsoluteComposition => true;

        /// <summary>
        /// Invalid when either the nutrient id or its value is missing. For example, id 7 with a
        /// null value counts as invalid, and so does a value of 1.5 with no id.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasInvalidReferenceNutrientAndValue => !ReferenceNutrientId.HasValue || !ReferenceNutrientValue.HasValue;

        [Newtonsoft.Json.JsonIgnore]
        public bool HasValidReferenceNutrientAndValue => !HasInvalidReferenceNutrientAndValue;

        /// <summary>
        /// Checks only the id, so a nutrient with no value still passes this test.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasInvalidReferenceNutrient => !ReferenceNutrientId.HasValue;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_NrOfBatches))]
        [RequiredField]
        public int? NrOfBatches
        {
            get => _nrOfBatches;
            set
            {
                if (Nullable.Equals(_nrOfBatches, value)) return;
                _nrOfBatches = value;
                // BatchWeight and VisualBatchWeight both use the batch count, so the first is
                // announced and the second is recomputed.
                NotifyOfPropertyChange(nameof(BatchWeight));
                NotifyOfPropertyChange();
                SetVisualBatchWeight();
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Duration))]
        public int? Duration
        {
            get => _duration;
            set
            {
                if (Nullable.Equals(_duration, value)) return;
                _duration = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Computed from the stored quantity on each read. For example, 5000 over 2 batches gives
        /// 2500, and a null in either input gives null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        public double? BatchWeight => Quantity / NrOfBatches;

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        public double? VisualBatchWeight
        {
            get => _visualBatchWeight;
            set
            { 
                // Usually written by SetVisualBatchWeight. A value set directly here is
                // overwritten the next time VisualQuantity or NrOfBatches changes.
                if (Nullable.Equals(_visualBatchWeight, value)) return;
                _visualBatchWeight = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_InternalReference))]
        [AlwaysAvailableField]
        [OverviewField(12)]
        [MaxLength(50)]
        public string InternalReference
        {
            get => _internalReference;
            set
            {
                if (string.Equals(_internalReference, value)) return;
                _internalReference = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RequiredField]
        [AlwaysAvailableField]
        public bool IsArchived
        {
            get => _isArchived;
            set
            {
                // A stored flag. No member of this class reads it.
                if (_isArchived == value) return;
                _isArchived = value;
                NotifyOfPropertyChange();
            }
        }

        /* Optimization */

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_OptimizationStatus))]
        public string OptimizationStatusName
        {
            get => _optimizationStatusName;
            set
            {
                // Kept as a plain string; no typed status property is derived from it in this
                // class.
                if (string.Equals(_optimizationStatusName, value)) return;
                _optimizationStatusName = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        public bool IsExported
        {
            get => _isExported;
            set
            {
                // A stored flag that no computed member of this class depends on.
                if (_isExported == value) return;
                _isExported = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Sequence))]
        [AlwaysAvailableField]
        [OverviewField(20)]
        public int? Sequence
        {
            get => _sequence;
            set
            {
                // A stored ordering value. It shares overview position 20 with IsApproved.
                if (Nullable.Equals(_sequence, value)) return;
                _sequence = value;
                NotifyOfPropertyChange();
            }
        }

        // Parameters
        [FieldToken(nameof(BestmixToken.UiLabel_ParameterValues))]
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ParameterValues1)]
        public ParameterValueCollection ParameterValues
        {
            get => _parameters;
            set
            {
                if (Equals(_parameters, value)) return;
                _parameters = value;
                // Every report parameter filter and TableParameters read this collection, and the
                // interface view uses a qualified name, so all of them are announced when it is
                // replaced.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(ReportParameterValues));
                NotifyOfPropertyChange(nameof(ReportInputParameterValues));
                NotifyOfPropertyChange(nameof(ReportResultParameterValues));
                NotifyOfPropertyChange(nameof(ReportParameterOnTopValues));
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(ParameterValues));
            }
        }

        /// <summary>
        /// Forwards the interface view to the public ParameterValues property.
        /// </summary>
        ParameterValueCollection IHasParameterValues.ParameterValues => ParameterValues;

        /// <summary>
        /// Fixed to true for production orders.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool ShowParameterUnitField => true;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_OptimizationType))]
        [RequiredField]
        [EnumNameField(nameof(OptimizationType))]
        public string OptimizationTypeName
        {
            get => _optimizationTypeName;
            set
            {
                // OptimizationType is resolved from this name, so it is announced with it.
                if (string.Equals(_optimizationTypeName, value)) return;
                _optimizationTypeName = value;
                NotifyOfPropertyChange(nameof(OptimizationType));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up by name on every read; only the string is persisted.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_OptimizationType))]
        [Newtonsoft.Json.JsonIgnore]
        public BestmixFormulaOptimizationType OptimizationType => BestmixFormulaOptimizationType.GetByName(OptimizationTypeName);

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_AllowedDeviation))]
        public double? AllowedDeviation
        {
            get => _allowedDeviation;
            set
            {
                // VisualAllowedDeviation scales this value, so it is announced too.
                if (Nullable.Equals(_allowedDeviation, value)) return;
                _allowedDeviation = value;
                NotifyOfPropertyChange(nameof(VisualAllowedDeviation));
                NotifyOfPropertyChange();
            }
        }

        [FieldToken(nameof(BestmixToken.Field_AllowedDeviation))]
        [Newtonsoft.Json.JsonIgnore]
        public double? VisualAllowedDeviation
        {
            // Note: Internal is fraction 0-1 now.
            get => AllowedDeviation * 100;
            // Divides by 100 before storing. For example, writing 2.5 stores 0.025, and stored
            // 0.05 reads back as 5. The guard compares percentages, and AllowedDeviation's setter
            // already raises this property, so the last line raises it a second time.
            set
            {
                if (Nullable.Equals(VisualAllowedDeviation, value)) return;
                AllowedDeviation = value / 100;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Formats as code, the translated product label, and the product master's display value.
        /// The cast reads DisplayValue through the ListObject type. When no master resolves the
        /// last part is empty, because null interpolates as nothing.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override string DisplayValue =>
            $"{Code} - {BestmixToken.Field_Product.TokenTranslatedValue} {((ListObject)ProductMaster)?.DisplayValue}";

        /// <summary>
        /// Joins code, description, product code and description, and the translated site label
        /// with the site description, all separated by " - ". The translated customer label and the
        /// customer description are appended only when CustomerId is not -1, so an order without a
        /// customer ends after the site.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string SnapshotDisplayValue =>
            $"{Code} - {DescriptionOrNoDescription} - {Product.Code} - {Product.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site.DescriptionOrNoDescription}" +
            (CustomerId == -1
                ? ""
                : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        /// <summary>
        /// Code and description joined by " - ", using the no-description fallback when the
        /// description is empty.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string CodeAndDescription => Code + " - " + DescriptionOrNoDescription;

        /// <summary>
        /// Joins a two-element collection expression with no separator. Main orders get "code -
        /// description - " in front of the product's display value, while include orders show only
        /// the product part. A missing product contributes an empty string.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string NutrientControlDisplayValue => string.Join("",
        [IsMain ? CodeAndDescription + " - " : "",
            ((ListObject)Product)?.DisplayValue ?? ""]);

        /// <summary>
        /// Pairs TemplateId with the template domain type, so callers can refer to the template
        /// without a separate type argument.
        /// </summary>
        public NorrorelTypedId GetTemplateTypedId() =>
            NorrorelTypedId.Create(BestmixDomainType.ProductionOrderTemplate, TemplateId);

        #region Calculated Fields

        [Newtonsoft.Json.JsonIgnore]
        public ProductionOrderInitializationPhaseTracker InitializationPhase
        {
            get => _initializationPhase;
            set
            {
                // The tracker is held only in memory; it is ignored by JSON and not marked as a
                // database field.
                if (Equals(_initializationPhase, value)) return;
                _initializationPhase = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Fixed to the on-product base; AnalysisBaseValue below follows the same basis.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.OnProduct;

        [FieldToken(nameof(BestmixToken.Field_ValueOnDryMatter))]
        public double? DryMatterValue
        {
            get => _dryMatterValue;
            set
            {
                // An in-memory value; it is neither serialized specially nor marked as a database
                // field.
                if (Nullable.Equals(_dryMatterValue, value)) return;
                _dryMatterValue = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Fixed to false for this type.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool PerBaseForAnalysisUnit => false;

        /// <summary>
        /// Sums AmountAbsolute over lot and include compositions, then divides by the evaporation
        /// factor. For example, amounts 600 and 400 with factor 0.8 give 1000 / 0.8 = 1250. A null
        /// factor makes the result null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? AnalysisBaseValue => ProductionOrderComposition.Sum(x => x.AmountAbsolute) /
                                            ProductEvaporationFactor;

        /// <summary>
        /// An alias for ReferenceNutrientValue. It is announced from that setter.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? ReferenceNutrientBase => ReferenceNutrientValue;

        [Newtonsoft.Json.JsonIgnore]
        public int? ReferenceNutrientId
        {
            get => _referenceNutrientId;
            set
            {
                if (Nullable.Equals(_referenceNutrientId, value)) return;
                _referenceNutrientId = value;
                // The validity flags, the nutrient lookup and the three formatter-based members
                // all read this id, so each is announced.
                NotifyOfPropertyChange(nameof(HasInvalidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(HasValidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(HasInvalidReferenceNutrient));
                NotifyOfPropertyChange(nameof(ReferenceNutrient));
                NotifyOfPropertyChange(nameof(ReferenceNutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(ReferenceNutrientUnitDescription));
                NotifyOfPropertyChange(nameof(ReferenceNutrientNumberOfDecimals));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolved from ReferenceNutrientId on each read.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ReferenceNutrient))]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

        [Newtonsoft.Json.JsonIgnore]
        public double? ReferenceNutrientValue
        {
            get => _referenceNutrientValue;
            set
            {
                if (Nullable.Equals(_referenceNutrientValue, value)) return;
                _referenceNutrientValue = value;
                // Both validity flags and ReferenceNutrientBase read this value, so they refresh
                // with it.
                NotifyOfPropertyChange(nameof(HasInvalidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(HasValidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientBase));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public double? VisualReferenceNutrientValue
        {
            get => _visualReferenceNutrientValue;
            set
            {
                // Kept apart from ReferenceNutrientValue; nothing here derives one from the other.
                if (Nullable.Equals(_visualReferenceNutrientValue, value)) return;
                _visualReferenceNutrientValue = value;
                NotifyOfPropertyChange();
            }
        }

        public int? UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (Nullable.Equals(_unitSystemId, value)) return;
                _unitSystemId = value;
                // The unit system picks the formatter, so the formatter and its derived unit text
                // and decimals are announced.
                NotifyOfPropertyChange(nameof(ReferenceNutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(ReferenceNutrientUnitDescription));
                NotifyOfPropertyChange(nameof(ReferenceNutrientNumberOfDecimals));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolves the unit system, then asks it for the reference nutrient's formatter. If the
        /// unit system does not resolve the result is null, which the two members below absorb.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NutrientDisplayFormatter ReferenceNutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(ReferenceNutrientId);

        /// <summary>
        /// With no formatter or no weight base unit, null text is passed to FromText.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NorrorelTranslateToken ReferenceNutrientUnitDescription =>
            NorrorelTranslateToken.FromText(ReferenceNutrientDisplayFormatter?.WeightBaseUnit?.DescriptionOrNoDescription);

        /// <summary>
        /// Falls back to 0 decimals when no formatter is available.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int ReferenceNutrientNumberOfDecimals => ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;

        public double? Density
        {
            get => _density;
            set
            {
                // Density and VisualDensity are stored separately; neither setter touches the
                // other.
                if (Nullable.Equals(_density, value)) return;
                _density = value;
                NotifyOfPropertyChange();
            }
        }

        public double? VisualDensity
        {
            get => _visualDensity;
            set
            {
                if (Nullable.Equals(_visualDensity, value)) return;
                _visualDensity = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Returns the same collection instance as ProductionOrderAnalysis, so edits through either
        /// are shared.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public AnalysisValueCollection Analysis => ProductionOrderAnalysis;

        /// <summary>
        /// Backing field for ReportData, declared here next to its property.
        /// </summary>
        ReportProductionOrderData _reportData;

        public ReportProductionOrderData ReportData
        {
            get => _reportData;
            set
            {
                if (Equals(_reportData, value)) return;
                _reportData = value;
                // Every report passthrough below reads ReportData, so all of them are announced
                // together with the interface-qualified name.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
                NotifyOfPropertyChange(nameof(Price));
                NotifyOfPropertyChange(nameof(PreviousPrice));
                NotifyOfPropertyChange(nameof(ProductPrice));
                NotifyOfPropertyChange(nameof(HistoricalProductPrice));
                NotifyOfPropertyChange(nameof(ReportProductionOrderAnalysis));
                NotifyOfPropertyChange(nameof(ReportNutrientPropertyLabelAnalysis));
                NotifyOfPropertyChange(nameof(ReportMaterialComposition));
                NotifyOfPropertyChange(nameof(ReportLotComposition));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Through the interface, a value that is not a ReportProductionOrderData becomes null by
        /// the as cast. That clears every report-derived value.
        /// </summary>
        IReportData IHasReportData.ReportData
        {
            get => ReportData;
            set
            {
                // Compares with the interface view before converting, so assigning the instance
                // already held does nothing.
                if (Equals(((IHasReportData)this).ReportData, value)) return;
                ReportData = value as ReportProductionOrderData;
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
            }
        }

        /// <summary>
        /// Null when no product master resolves. The decorator below supplies the no-description
        /// form.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IMultiLanguageTextRead ProductExtendedDescription =>
            ProductMaster?.ExtendedDescription;

        [Newtonsoft.Json.JsonIgnore]
        public IMultiLanguageTextRead ProductExtendedDescriptionOrNoDescription =>
            new MultiLanguageTextNoDescriptionDecorator(ProductExtendedDescription);

        /// <summary>
        /// Fixed to false. The report customer handling below is separate from this flag.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasCustomer => false;

        public int? ReportCustomerId
        {
            get => _reportCustomerId;
            set
            {
                if (Nullable.Equals(_reportCustomerId, value)) return;
                _reportCustomerId = value;
                // The report customer lookup and the report-facing product customer both read this
                // id.
                NotifyOfPropertyChange(nameof(ReportCustomer));
                NotifyOfPropertyChange(nameof(ProductCustomerForReport));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId);

        /// <summary>
        /// An explicit report customer wins; otherwise the product's own customer is used. For
        /// example, ReportCustomerId 5 resolves customer 5 even if the product names another
        /// customer.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ListCustomer ProductCustomerForReport => ReportCustomer ?? Product?.Customer;

        /// <summary>
        /// Null when ProductId does not resolve to a product.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int? ProductVersion => Product?.Version;

        /// <summary>
        /// Prefixes the translated version abbreviation to the product version. For example, with a
        /// prefix "v" and version 3 it gives "v3". With no product only the prefix remains, because
        /// null interpolates as empty.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string VersionAbbreviation => $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{ProductVersion}";

        /// <summary>
        /// Scales the product's fraction to a percentage. For example, 0.02 gives 2, and a missing
        /// product gives null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? ProductEvaporationPercentage => Product?.Evaporation * 100;

        /// <summary>
        /// The same conversion as ProductionDateLocal, but read-only.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? ProductionDateLocalTime => ProductionDate?.ToLocalTime();

        // Report

        [Newtonsoft.Json.JsonIgnore]
        public double? Price => ReportData?.Price;
        /// <summary>
        /// The price values pass straight through from ReportData and are null until report data
        /// has been assigned.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? PreviousPrice => ReportData?.PreviousPrice;
        [Newtonsoft.Json.JsonIgnore]
        public double? ProductPrice => ReportData?.ProductPrice;
        [Newtonsoft.Json.JsonIgnore]
        public double? HistoricalProductPrice => ReportData?.HistoricalProductPrice;

        /// <summary>
        /// The category attributes group these report members under analysis, composition and
        /// parameter headings.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportProductionOrderAnalysis ReportProductionOrderAnalysis => ReportData?.ProductionOrderAnalysis;

        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportProductionOrderAnalysis ReportNutrientPropertyLabelAnalysis => ReportData?.NutrientPropertyLabelAnalysis;

        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportProductionOrderMaterialComposition ReportMaterialComposition => ReportData?.MaterialComposition;

        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportProductionOrderLotComposition ReportLotComposition => ReportData?.LotComposition;

        /// <summary>
        /// Builds a new collection on each read from the parameter values whose ParameterId is
        /// listed, in ParameterValues order. Ids with no matching value are ignored. For example,
        /// ids 3 and 5 over values for 1, 3 and 4 give only the value for 3.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportParameterValues =>
            new ParameterValueCollection(ParameterValues?.Where(x => ReportParameterIds.Contains(x.ParameterId)));

        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportInputParameterValues =>
            new ParameterValueCollection(ParameterValues?.Where(x => ReportInputParameterIds.Contains(x.ParameterId)));

        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportResultParameterValues =>
            new ParameterValueCollection(ParameterValues?.Where(x => ReportResultParameterIds.Contains(x.ParameterId)));

        [Newtonsoft.Json.JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportParameterOnTopValues =>
            new ParameterValueCollection(ParameterValues?.Where(x => ReportParameterOnTopIds.Contains(x.ParameterId)));

        public List<int> ReportParameterIds
        {
            get => _reportParameterIds;
            set
            {
                // List does not override Equals, so this is a reference check. Adding or removing
                // ids in the existing list raises no notification, so the matching filter is not
                // announced.
                if (Equals(_reportParameterIds, value)) return;
                _reportParameterIds = value;
                NotifyOfPropertyChange(nameof(ReportParameterValues));
                NotifyOfPropertyChange();
            }
        }

        [FieldToken(nameof(BestmixToken.Field_InputResultParameters))]
        public List<int> ReportInputParameterIds
        {
            get => _reportInputParameterIds;
            set
            {
                // The same reference check applies; only assigning a new list refreshes
                // ReportInputParameterValues.
                if (Equals(_reportInputParameterIds, value)) return;
                _reportInputParameterIds = value;
                NotifyOfPropertyChange(nameof(ReportInputParameterValues));
                NotifyOfPropertyChange();
            }
        }

        public List<int> ReportResultParameterIds
        {
            get => _reportResultParameterIds;
            set
            {
                // Only assigning a new list refreshes ReportResultParameterValues.
                if (Equals(_reportResultParameterIds, value)) return;
                _reportResultParameterIds = value;
                NotifyOfPropertyChange(nameof(ReportResultParameterValues));
                NotifyOfPropertyChange();
            }
        }

        public List<int> ReportParameterOnTopIds
        {
            get => _reportParameterOnTopIds;
            set
            {
                // Only assigning a new list refreshes ReportParameterOnTopValues.
                if (Equals(_reportParameterOnTopIds, value)) return;
                _reportParameterOnTopIds = value;
                NotifyOfPropertyChange(nameof(ReportParameterOnTopValues));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The constructor does not create this collection, so it stays null until a caller assigns
        /// it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsOnProduct
        {
            get => _analysisConstraintsOnProduct;
            set
            {
                if (Equals(_analysisConstraintsOnProduct, value)) return;
                _analysisConstraintsOnProduct = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Returns the ParameterValues instance itself, which is why the ParameterValues setter
        /// announces it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ParameterValueCollection TableParameters => ParameterValues;

        [Newtonsoft.Json.JsonIgnore]
        public int? EquationId
        {
            get => _equationId;
            set
            {
                if (Nullable.Equals(_equationId, value)) return;
                _equationId = value;
                // Equation is resolved from this id and is announced with it.
                NotifyOfPropertyChange(nameof(Equation));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ListEquation Equation => GetListObject<ListEquation>(EquationId);

        [Newtonsoft.Json.JsonIgnore]
        public Func<ScriptProductionOrderLotComposition> GetScriptLotComposition
        {
            get => _getScriptLotComposition;
            set
            {
                // Delegate equality compares target and method, so assigning an equivalent
                // delegate does nothing.
                if (Equals(_getScriptLotComposition, value)) return;
                _getScriptLotComposition = value;
                NotifyOfPropertyChange(nameof(ScriptLotComposition));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Null when no factory is set; otherwise the factory runs on each read.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ScriptProductionOrderLotComposition ScriptLotComposition => GetScriptLotComposition?.Invoke();

        /// <summary>
        /// Through this interface the order reports -1, meaning no customer, whatever the product
        /// master's customer is. Writing -1 does nothing, and any other value throws
        /// NotSupportedException.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        int IHasCustomerId.CustomerId
        {
            get => -1;
            set
            {
                if (((IHasCustomerId)this).CustomerId == value) return;
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Fixed at 0. DisplayVersion near the top of the class reads this member.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int Version => 0;

        #endregion

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ReasonForChange))]
        public string ReasonForChange
        {
            get => _reasonForChange;
            set
            {
                // Stored text; no other member of this class reads it.
                if (string.Equals(_reasonForChange, value)) return;
                _reasonForChange = value;
                NotifyOfPropertyChange();
            }
        }


        #endregion

        /// <summary>
        /// Forwards the interface property to the base class's OriginalJson in both directions,
        /// without the change guard the other setters use.
        /// </summary>
        string IUsesClientSideBusinessLogic.OriginalJson
        {
            get => base.OriginalJson;
            set => base.OriginalJson = value;
        }
    }
}
