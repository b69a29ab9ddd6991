/*
 * Lists a production order: plain values such as IDs, dates, quantities and flags are serialized,
 * while JsonIgnore'd properties resolve those IDs into related list objects through GetListObject
 * and build display text from them. Setters return early on an unchanged value. Otherwise they
 * store it and raise change notifications for the derived properties that read it, so related
 * objects, keys and display strings refresh together. The security key combines folder, template
 * and site. An approved order reports its delete relations as overruled and carries a dedicated
 * delete message.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Procision
{
    public sealed class ListProductionOrder : ListObjectWithCodeDescFolder<ProductionOrder>, IHasProductionOrderQuantities, IArchive, IMaterial, IHasHistoricalPrice,
        IHasDomainSubType<BestmixProductionOrderSubType>, IHasCustomer, IHasSite, ICanOverruleDeleteRelation, IPermissionNoneAllowed, ICanBeBlockedBySecurity,
        IHasOptimizationStatus, IHasVersion, IListMaterial
    {
        /// <summary>
        /// Backing fields for the public properties; for the nullable ones, null means the value is
        /// not set.
        /// </summary>
        private int _templateId;
        private int _poNumber;
        private string _domainSubTypeName;
        private int _productMasterId;
        private int _siteId;
        private int _productId;
        private bool _isInclude;
        private DateTime? _approvedOn;
        private int? _productionLineId;
        private int? _ingredientPricelistId;
        private DateTime? _productionDate;
        private double? _basalQuantity;
        private double? _visualBasalQuantity;
        private double? _ingoingQuantity;
        private double? _visualIngoingQuantity;
        private double? _quantity;
        private double? _visualQuantity;
        private string _internalReference;
        private bool _isArchived;
        private string _optimizationStatusName;
        private bool _isExported;
        private int? _sequence;

        [JsonIgnore] public override string DomainKey => CreateDomainKey(Code);
        /// <summary>
        /// The security key reads TemplateId and SiteId besides FolderId, which is why both of
        /// those setters raise a SecurityKey notification.
        /// </summary>
        [JsonIgnore] public override string SecurityKey => CreateSecurityKey(FolderId, TemplateId, SiteId);

        public int TemplateId { get => _templateId; set { if (_templateId == value) { return; } _templateId = value; NotifyOfPropertyChange(nameof(SecurityKey)); NotifyOfPropertyChange(nameof(ProductionOrderTemplate)); NotifyOfPropertyChange(); } }
        /// <summary>
        /// Computed on each read from TemplateId, so the TemplateId setter raises this property's
        /// notification.
        /// </summary>
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_Template))] public ListProductionOrderTemplate ProductionOrderTemplate => GetListObject<ListProductionOrderTemplate>(TemplateId);
        [JsonIgnore] public string MaterialTypeName => BestmixDomainType.ProductionOrder.Name;
        public int PONumber { get => _poNumber; set { if (_poNumber == value) { return; } _poNumber = value; NotifyOfPropertyChange(); } }
        /// <summary>
        /// The ordinal comparison makes a case-only change count as a new value, which also
        /// re-raises DomainSubType.
        /// </summary>
        public string DomainSubTypeName { get => _domainSubTypeName; set { if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) { return; } _domainSubTypeName = value; NotifyOfPropertyChange(nameof(DomainSubType)); NotifyOfPropertyChange(); } }
        [JsonIgnore] public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
        /// <summary>
        /// Product code, description, customer, CustomerId and DisplayValue all read through the
        /// product master, so changing the master ID notifies each of them. ListViewDisplayValue
        /// does not read the master and is not raised here.
        /// </summary>
        public int ProductMasterId { get => _productMasterId; set { if (_productMasterId == value) { return; } _productMasterId = value; NotifyOfPropertyChange(nameof(ProductMaster)); NotifyOfPropertyChange(nameof(ProductCode)); NotifyOfPropertyChange(nameof(ProductDescriptionOrNoDescription)); NotifyOfPropertyChange(nameof(Customer)); NotifyOfPropertyChange(nameof(CustomerDescription)); NotifyOfPropertyChange(nameof(DisplayValue)); NotifyOfPropertyChange(nameof(CustomerId)); NotifyOfPropertyChange(); } }
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_Product))] public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_ProductCode))] public string ProductCode => ProductMaster?.Code;
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_ProductDescription))] public string ProductDescriptionOrNoDescription => ProductMaster?.DescriptionOrNoDescription;
        /// <summary>
        /// SiteId also feeds SecurityKey and ListViewDisplayValue, so reassigning it raises those
        /// along with Site and SiteDescription.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_ProductSite))] public int SiteId { get => _siteId; set { if (_siteId == value) { return; } _siteId = value; NotifyOfPropertyChange(nameof(SecurityKey)); NotifyOfPropertyChange(nameof(Site)); NotifyOfPropertyChange(nameof(SiteDescription)); NotifyOfPropertyChange(nameof(ListViewDisplayValue)); NotifyOfPropertyChange(); } }
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_ProductSite))] public ListSite Site => GetListObject<ListSite>(SiteId);
        /// <summary>
        /// The customer comes from the product master, not from this order. A missing master or a
        /// CustomerId of -1 gives null. For example, a master with CustomerId 7 looks up
        /// ListCustomer 7.
        /// </summary>
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_ProductCustomer))] public ListCustomer Customer => (ProductMaster?.CustomerId ?? -1) == -1 ? null : GetListObject<ListCustomer>(ProductMaster?.CustomerId);
        /// <summary>
        /// ProductId selects the versioned product. It feeds ProductVersion, VersionAbbreviation,
        /// ListViewDisplayValue and the evaporation factor, so all of them are notified here.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_Version))] public int ProductId { get => _productId; set { if (_productId == value) { return; } _productId = value; NotifyOfPropertyChange(nameof(Product)); NotifyOfPropertyChange(nameof(ProductVersion)); NotifyOfPropertyChange(nameof(VersionAbbreviation)); NotifyOfPropertyChange(nameof(ListViewDisplayValue)); NotifyOfPropertyChange(nameof(ProductEvaporationFactor)); NotifyOfPropertyChange(); } }
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_Version))] public ListProduct Product => GetListObject<ListProduct>(ProductId);
        [JsonIgnore] public int? ProductVersion => Product?.Version;
        [JsonIgnore] public double? ProductEvaporationFactor => Product?.FormulaEvaporationFactor;
        public bool IsInclude { get => _isInclude; set { if (_isInclude == value) { return; } _isInclude = value; NotifyOfPropertyChange(); } }
        /// <summary>
        /// A non-null approval date is the sole test for IsApproved, and
        /// DeleteRelationsAreOverruled follows IsApproved, so both are raised when the date
        /// changes.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_ApprovedOn))] public DateTime? ApprovedOn { get => _approvedOn; set { if (_approvedOn == value) { return; } _approvedOn = value; NotifyOfPropertyChange(nameof(IsApproved)); NotifyOfPropertyChange(nameof(DeleteRelationsAreOverruled)); NotifyOfPropertyChange(); } }
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_Approved))] public bool IsApproved => ApprovedOn != null;
        [JsonIgnore] public bool DeleteRelationsAreOverruled => IsApproved;
        /// <summary>
        /// Returned whether or not the order is approved; the token names the approved-order case.
        /// </summary>
        [JsonIgnore] public NorrorelTranslateToken CustomDeleteMessage => BestmixToken.ErrMsg_ProductOrder_CannotDeleteApprovedProductionOrder;

        public int? ProductionLineId { get => _productionLineId; set { if (_productionLineId == value) { return; } _productionLineId = value; NotifyOfPropertyChange(nameof(ProductionLine)); NotifyOfPropertyChange(); } }
        [JsonIgnore] public ListProductionLine ProductionLine => GetListObject<ListProductionLine>(ProductionLineId);

        public int? IngredientPricelistId { get => _ingredientPricelistId; set { if (_ingredientPricelistId == value) { return; } _ingredientPricelistId = value; NotifyOfPropertyChange(nameof(IngredientPricelist)); NotifyOfPropertyChange(); } }
        [JsonIgnore] public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);
        /// <summary>
        /// Always false, whatever price list IngredientPricelistId points to.
        /// </summary>
        [JsonIgnore] public bool HasHistoricalPrice => false;
        /// <summary>
        /// ProductionDate holds the universal form. Writing through ProductionDateLocal goes
        /// through this setter, so ProductionDateLocal is notified from here too.
        /// </summary>
        public DateTime? ProductionDate { get => _productionDate; set { if (_productionDate == value) { return; } _productionDate = value; NotifyOfPropertyChange(nameof(ProductionDateLocal)); NotifyOfPropertyChange(); } }
        /// <summary>
        /// Converts on every read and write. For example, at UTC+2, assigning 14:00 local stores
        /// 12:00. A value of unspecified kind is treated as UTC by ToLocalTime and as local by
        /// ToUniversalTime. The early return compares against the converted value.
        /// </summary>
        [JsonIgnore] public DateTime? ProductionDateLocal { get => ProductionDate?.ToLocalTime(); set { if (ProductionDateLocal == value) { return; } ProductionDate = value?.ToUniversalTime(); NotifyOfPropertyChange(); } }
        /// <summary>
        /// Each of the six quantity properties below notifies only itself, and no other member here
        /// reads them.
        /// </summary>
        public double? BasalQuantity
        {
            get => _basalQuantity;
            set
            {
                // Nullable.Equals treats two nulls as equal, and also two NaN values, so neither
                // case re-notifies. A change between null and a number does.
                if (Nullable.Equals(_basalQuantity, value))
                {
                    return;
                }

                _basalQuantity = value;
                NotifyOfPropertyChange(nameof(BasalQuantity));
            }
        }

        /// <summary>
        /// Stored apart from BasalQuantity; nothing in this class keeps the two in step.
        /// </summary>
        public double? VisualBasalQuantity
        {
            get => _visualBasalQuantity;
            set
            {
                if (Nullable.Equals(_visualBasalQuantity, value))
                {
                    return;
                }

                _visualBasalQuantity = value;
                NotifyOfPropertyChange(nameof(VisualBasalQuantity));
            }
        }

        public double? IngoingQuantity
        {
            get => _ingoingQuantity;
            set
            {
                if (Nullable.Equals(_ingoingQuantity, value))
                {
                    return;
                }

                _ingoingQuantity = value;
                NotifyOfPropertyChange(nameof(IngoingQuantity));
            }
        }

        public double? VisualIngoingQuantity
        {
            get => _visualIngoingQuantity;
            set
            {
                if (Nullable.Equals(_visualIngoingQuantity, value))
                {
                    return;
                }

                _visualIngoingQuantity = value;
                NotifyOfPropertyChange(nameof(VisualIngoingQuantity));
            }
        }

        public double? Quantity
        {
            get => _quantity;
            set
            {
                if (Nullable.Equals(_quantity, value))
                {
                    return;
                }

                _quantity = value;
                NotifyOfPropertyChange(nameof(Quantity));
            }
        }

        public double? VisualQuantity
        {
            get => _visualQuantity;
            set
            {
                if (Nullable.Equals(_visualQuantity, value))
                {
                    return;
                }

                _visualQuantity = value;
                NotifyOfPropertyChange(nameof(VisualQuantity));
            }
        }

        public string InternalReference
        {
            get => _internalReference;
            set
            {
                // Null and an empty string compare as different here, so switching between them
                // raises a notification.
                if (string.Equals(_internalReference, value, StringComparison.Ordinal))
                {
                    return;
                }

                _internalReference = value;
                NotifyOfPropertyChange(nameof(InternalReference));
            }
        }

        public bool IsArchived { get => _isArchived; set { if (_isArchived == value) { return; } _isArchived = value; NotifyOfPropertyChange(); } }
        
        /// <summary>
        /// Stored as a plain name with no derived property, so only its own notification fires.
        /// </summary>
        public string OptimizationStatusName { get => _optimizationStatusName; set { if (string.Equals(_optimizationStatusName, value, StringComparison.Ordinal)) { return; } _optimizationStatusName = value; NotifyOfPropertyChange(); } }
        
        public bool IsExported { get => _isExported; set { if (_isExported == value) { return; } _isExported = value; NotifyOfPropertyChange(nameof(IsExported)); } }
        
        /// <summary>
        /// Null and 0 are different values, so moving between them notifies.
        /// </summary>
        public int? Sequence { get => _sequence; set { if (_sequence == value) { return; } _sequence = value; NotifyOfPropertyChange(nameof(Sequence)); } }

        [JsonIgnore] public string SiteDescription => Site?.DescriptionOrNoDescription;
        [JsonIgnore] public string CustomerDescription => Customer?.DescriptionOrNoDescription;
        /// <summary>
        /// With no product, ProductVersion is null and interpolates as empty, leaving only the
        /// translated abbreviation.
        /// </summary>
        [JsonIgnore] public string VersionAbbreviation => $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{ProductVersion}";
        /// <summary>
        /// Reads through ProductMaster, which is why ProductMasterId raises DisplayValue. A missing
        /// master ends the text right after the translated product label.
        /// </summary>
        [JsonIgnore] public override string DisplayValue => $"{Code} - {BestmixToken.Field_Product.TokenTranslatedValue} {ProductMaster?.DisplayValue}";
        /// <summary>
        /// Built from code, description, product version and site, and raised by the SiteId and
        /// ProductId setters. A missing site leaves the part after the bar empty.
        /// </summary>
        [JsonIgnore] public override string ListViewDisplayValue => $"{Code} - {DescriptionOrNoDescription} - {BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{ProductVersion} | {Site?.DescriptionOrNoDescription}";
        /// <summary>
        /// Read-only in effect: it mirrors the product master's customer, or -1 when there is none.
        /// Assigning the current value is ignored, and any other value throws
        /// NotSupportedException.
        /// </summary>
        [JsonIgnore] public int CustomerId { get => ProductMaster?.CustomerId ?? -1; set { if (CustomerId == value) { return; } throw new NotSupportedException(); } }

        /// <summary>
        /// Inside this class, Version binds to the hiding member below, so DisplayVersion is always
        /// 0 and never null.
        /// </summary>
        [JsonIgnore] public int? DisplayVersion => Version;
        /// <summary>
        /// Hides the inherited Version with a constant 0; code holding the object as its base type
        /// still reads the inherited member.
        /// </summary>
        [JsonIgnore] public new int Version => 0;
    }
}
