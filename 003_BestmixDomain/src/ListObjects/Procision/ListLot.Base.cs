/*
 * Represents one lot in list form: its identity, storage placement, linked material, dates and
 * quantities, plus lookups of related list objects from stored ids. Each settable property writes
 * its backing field only when the value actually changes. It then calls NotifyOfPropertyChange for
 * every computed member that reads that value, and last for the property itself, so values such as
 * DomainKey, SecurityKey and ListViewDisplayValue are re-read together. Computed and lookup
 * members carry JsonIgnore, so Json.NET serialization keeps only ids, names and raw values. Dates
 * are held in UTC, with local-time views on top. A null available quantity means the lot has no
 * quantity limit.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainConstants;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Domain.ListObjects.Procision
{
    public sealed class ListLot : ListObjectWithCodeDescFolder<Lot>, IHasTemplate, IMaterial, IHasId, IHasMaterialTypeName,
        IHasDisplayValue, IHasImage, IHasCode, IHasDescription, IHasExtendedDescription, IHasHistoricalPrice,
        IHasLotQuantities, IHasDomainSubType<BestmixLotSubType>, ICanOverruleDeleteRelation, IArchive, IHasOptionalSiteId
    {
        #region IMaterial

        private int _templateId;

        /// <summary>
        /// The key combines Code with StorageBinId, StorageLocation and SiteId. Two lots with the
        /// same code therefore get different keys when their bin, location or site differ. The
        /// setters of those three notify DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, StorageBinId, StorageLocation, SiteId);

        /// <summary>
        /// Built from FolderId, TemplateId and SiteId; the TemplateId and SiteId setters notify it,
        /// so changing the template or the site changes this key.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, TemplateId, SiteId);

        public int TemplateId
        {
            get { return _templateId; }
            set
            {
                if (_templateId == value) return;
                _templateId = value;
                // SecurityKey and LotTemplate both read TemplateId, so they are notified before
                // TemplateId itself.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(LotTemplate));
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }

        /// <summary>
        /// Always the Lot domain type's name, whatever material the lot is linked to; the linked
        /// material's type is kept in LinkedMaterialTypeName.
        /// </summary>
        [JsonIgnore] public string MaterialTypeName => BestmixDomainType.Lot.Name;

        #endregion

        private int? _sequence;

        public int? Sequence
        {
            get { return _sequence; }
            set
            {
                // This is a nullable comparison: null to null is no change, while null to 0 is a
                // change and notifies.
                if (_sequence == value) return;
                _sequence = value;
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

        private string _storageLocation;

        public string StorageLocation
        {
            get { return _storageLocation; }
            set
            {
                // The comparison is ordinal, so a case-only edit counts as a change, and null and
                // an empty string are treated as different values.
                if (string.Equals(_storageLocation, value, StringComparison.Ordinal))
                    return;
                _storageLocation = value;
                // StorageLocation is part of DomainKey and adds a " - location" suffix to
                // ListViewDisplayValue.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(StorageLocation));
            }
        }

        /// <summary>
        /// Looked up from TemplateId on each read; nothing is cached on this object.
        /// </summary>
        [JsonIgnore] public ListLotTemplate LotTemplate => GetListObject<ListLotTemplate>(TemplateId);

        private string _linkedMaterialTypeName;

        /// <summary>
        /// Resolved from the stored name on each read; only the name is serialized.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType LinkedMaterialType => NorrorelDomainType.GetByName(LinkedMaterialTypeName);

        /// <summary>
        /// Reference to NorrorelDomainType
        /// </summary>
        public string LinkedMaterialTypeName
        {
            get { return _linkedMaterialTypeName; }
            set
            {
                if (String.Equals(_linkedMaterialTypeName, value, StringComparison.Ordinal)) return;
                _linkedMaterialTypeName = value;
                // The linked type name feeds LinkedMaterialType, the LinkedMaterial lookup and its
                // Ingredient and Product casts, and the mapped lot sub-type. All of them are
                // therefore notified.
                NotifyOfPropertyChange(nameof(LinkedMaterialType));
                NotifyOfPropertyChange(nameof(LinkedMaterial));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(Product));
                // This literal is the qualified name of the explicitly implemented
                // DomainSubTypeName below, whose value is mapped from this name. A nameof
                // expression would give only the short member name.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDomainSubType.DomainSubTypeName");
                NotifyOfPropertyChange(nameof(LinkedMaterialTypeName));
            }
        }

        [JsonIgnore]
        public IMaterial LinkedMaterial => GetListObject(LinkedMaterialType, LinkedMaterialId) as IMaterial;

        private int _linkedMaterialId;
        public int LinkedMaterialId
        {
            get { return _linkedMaterialId; }
            set
            {
                if (_linkedMaterialId == value) return;
                _linkedMaterialId = value;
                // Type and id together identify the linked material, so this setter notifies the
                // same lookups as LinkedMaterialTypeName, apart from the type and sub-type.
                NotifyOfPropertyChange(nameof(LinkedMaterial));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(LinkedMaterialId));
            }
        }

        /// <summary>
        /// Null unless the linked material is a ListIngredient; Product below does the same for
        /// ListProduct.
        /// </summary>
        [JsonIgnore] public ListIngredient Ingredient => LinkedMaterial as ListIngredient;

        [JsonIgnore] public ListProduct Product => LinkedMaterial as ListProduct;

        private int _productMasterId;
        public int ProductMasterId
        {
            get { return _productMasterId; }
            set
            {
                if (_productMasterId == value) return;
                _productMasterId = value;
                // ProductMaster is looked up from this id on each read, so it must be notified
                // when the id changes.
                NotifyOfPropertyChange(nameof(ProductMaster));
                NotifyOfPropertyChange(nameof(ProductMasterId));
            }
        }

        [JsonIgnore] public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);

        string IHasDomainSubType.DomainSubTypeName
        {
            // The sub-type has no field of its own. It is mapped from LinkedMaterialTypeName on
            // read, and the setter maps the other way into that name.
            get => BestmixLotSubType.NameFromMaterialTypeName(LinkedMaterialTypeName);
            set
            {
                // This compares with the current mapped value, not with a field. Assigning
                // LinkedMaterialTypeName notifies this name only when the mapped material name
                // differs. The explicit notification after it makes sure the name is raised in
                // every case.
                if (string.Equals(((IHasDomainSubType)this).DomainSubTypeName, value, StringComparison.Ordinal)) return;
                LinkedMaterialTypeName = BestmixLotSubType.NameToMaterialTypeName(value);
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDomainSubType.DomainSubTypeName");
            }
        }

        [JsonIgnore]
        NorrorelDomainSubType IHasDomainSubType.DomainSubType => NorrorelDomainSubType.GetByName(((IHasDomainSubType)this).DomainSubTypeName);

        private int? _siteId;

        public int? SiteId
        {
            get { return _siteId; }
            set
            {
                // SiteId feeds DomainKey, SecurityKey, Site, SiteDescription and the " | site"
                // suffix of ListViewDisplayValue, so all of them are notified.
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(SiteDescription));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// Null when no SiteId is set. It is also null when the Site lookup gives null, because of
        /// the null-conditional access.
        /// </summary>
        [JsonIgnore] public string SiteDescription => SiteId.HasValue ? Site?.DescriptionOrNoDescription : null;

        [JsonIgnore] public ListSite Site => GetListObject<ListSite>(SiteId);

        private int _lotPackagingId;

        public int LotPackagingId
        {
            get { return _lotPackagingId; }
            set
            {
                if (_lotPackagingId == value) return;
                _lotPackagingId = value;
                // LotPackaging, NutrientToleranceTable, Status and Currency each follow this
                // pattern: the setter notifies the lookup that reads the id, and the lookup runs
                // again on each read.
                NotifyOfPropertyChange(nameof(LotPackaging));
                NotifyOfPropertyChange(nameof(LotPackagingId));
            }
        }

        [JsonIgnore] public ListLotPackaging LotPackaging => GetListObject<ListLotPackaging>(LotPackagingId);

        private int? _nutrientToleranceTableId;

        public int? NutrientToleranceTableId
        {
            get { return _nutrientToleranceTableId; }
            set
            {
                if (_nutrientToleranceTableId == value) return;
                _nutrientToleranceTableId = value;
                NotifyOfPropertyChange(nameof(NutrientToleranceTable));
                NotifyOfPropertyChange(nameof(NutrientToleranceTableId));
            }
        }

        [JsonIgnore] public ListNutrientToleranceTable NutrientToleranceTable => GetListObject<ListNutrientToleranceTable>(NutrientToleranceTableId);

        private int _statusId;

        public int StatusId
        {
            get { return _statusId; }
            set
            {
                if (_statusId == value) return;
                _statusId = value;
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        [JsonIgnore] public ListStatus Status => GetListObject<ListStatus>(StatusId);

        private int _currencyId;

        public int CurrencyId
        {
            get { return _currencyId; }
            set
            {
                if (_currencyId == value) return;
                _currencyId = value;
                NotifyOfPropertyChange(nameof(Currency));
                NotifyOfPropertyChange(nameof(CurrencyId));
            }
        }

        /// <summary>
        /// The currency is looked up as a ListUnit by CurrencyId.
        /// </summary>
        [JsonIgnore] public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);

        private string _internalReference;

        public string InternalReference
        {
            get { return _internalReference; }
            set
            {
                if (string.Equals(_internalReference, value, StringComparison.Ordinal)) return;
                _internalReference = value;
                NotifyOfPropertyChange(nameof(InternalReference));
            }
        }

        private string _externalReference;

        public string ExternalReference
        {
            get { return _externalReference; }
            set
            {
                if (string.Equals(_externalReference, value, StringComparison.Ordinal)) return;
                _externalReference = value;
                NotifyOfPropertyChange(nameof(ExternalReference));
            }
        }

        private DateTime? _intakeDate;

        public DateTime? IntakeDate
        {
            get => _intakeDate;
            set
            {
                if (_intakeDate == value) return;
                _intakeDate = value;
                // IntakeDate holds the UTC value, and IntakeDateLocal converts it on read, so both
                // are notified.
                NotifyOfPropertyChange(nameof(IntakeDateLocal));
                NotifyOfPropertyChange(nameof(IntakeDate));
            }
        }

        [JsonIgnore]
        public DateTime? IntakeDateLocal
        {
            // ToLocalTime treats a value of Unspecified kind as UTC, so a stored date with no kind
            // is still shown shifted to local time.
            get => IntakeDate?.ToLocalTime();
            set
            {
                // The comparison is done in local time. A real change is converted to UTC and
                // written through IntakeDate, whose setter also notifies this property.
                if (IntakeDateLocal == value) return;
                // ToUniversalTime treats an Unspecified value as local time, so an input with no
                // kind is shifted to UTC before it is stored.
                IntakeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(IntakeDateLocal));
            }
        }

        private DateTime? _available;

        public DateTime? Available
        {
            get => _available;
            set
            {
                if (_available == value) return;
                _available = value;
                NotifyOfPropertyChange(nameof(AvailableDateLocal));
                NotifyOfPropertyChange(nameof(Available));
            }
        }

        [JsonIgnore]
        public DateTime? AvailableDateLocal
        {
            // Same UTC-storage pattern as IntakeDateLocal, applied to Available.
            get => Available?.ToLocalTime();
            set
            {
                if (AvailableDateLocal == value) return;
                Available = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(AvailableDateLocal));
            }
        }

        private DateTime? _shelflifeDate;

        public DateTime? ShelflifeDate
        {
            get { return _shelflifeDate; }
            set
            {
                if (_shelflifeDate == value) return;
                _shelflifeDate = value;
                NotifyOfPropertyChange(nameof(ShelflifeDateLocal));
                NotifyOfPropertyChange(nameof(ShelflifeDate));
            }
        }

        [JsonIgnore] public DateTime? ShelflifeDateLocal
        {
            // Same UTC-storage pattern, applied to the shelf-life date.
            get => ShelflifeDate?.ToLocalTime();
            set
            {
                if (ShelflifeDateLocal == value) return;
                ShelflifeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(ShelflifeDateLocal));
            }
        }

        /// <summary>
        /// Null means no limit, not zero: a lot with null is unlimited, while a lot with 0 is
        /// limited and empty.
        /// </summary>
        [JsonIgnore] public bool HasUnlimitedQuantity => AvailableQuantity is null;

        private double? _availableQuantity;

        public double? AvailableQuantity
        {
            get { return _availableQuantity; }
            set
            {
                if (_availableQuantity == value) return;
                _availableQuantity = value;
                // HasUnlimitedQuantity, IsAvailable and Quantity all read AvailableQuantity, so
                // each of them is notified.
                NotifyOfPropertyChange(nameof(HasUnlimitedQuantity));
                NotifyOfPropertyChange(nameof(IsAvailable));
                NotifyOfPropertyChange(nameof(Quantity));
                NotifyOfPropertyChange(nameof(AvailableQuantity));
            }
        }

        /// <summary>
        /// The visual quantities are separate stored values. Changing AvailableQuantity or
        /// AllocatedQuantity does not update them.
        /// </summary>
        private double _visualAvailableQuantity;

        public double VisualAvailableQuantity
        {
            get { return _visualAvailableQuantity; }
            set
            {
                if (_visualAvailableQuantity == value) return;
                _visualAvailableQuantity = value;
                NotifyOfPropertyChange(nameof(VisualAvailableQuantity));
            }
        }

        private double? _allocatedQuantity;

        public double? AllocatedQuantity
        {
            get { return _allocatedQuantity; }
            set
            {
                if (_allocatedQuantity == value) return;
                _allocatedQuantity = value;
                // The allocated quantity feeds Quantity and IsStarted, and through IsStarted also
                // DeleteRelationsAreOverruled.
                NotifyOfPropertyChange(nameof(Quantity));
                NotifyOfPropertyChange(nameof(IsStarted));
                NotifyOfPropertyChange(nameof(DeleteRelationsAreOverruled));
                NotifyOfPropertyChange(nameof(AllocatedQuantity));
            }
        }

        private double _visualAllocatedQuantity;

        public double VisualAllocatedQuantity
        {
            get { return _visualAllocatedQuantity; }
            set
            {
                if (_visualAllocatedQuantity == value) return;
                _visualAllocatedQuantity = value;
                NotifyOfPropertyChange(nameof(VisualAllocatedQuantity));
            }
        }

        /// <summary>
        /// This is a lifted addition. When AvailableQuantity is null the result is null
        /// (unlimited), whatever is allocated. Otherwise a missing allocation counts as 0: 40
        /// available with 10 allocated gives 50, and 40 with null allocated gives 40.
        /// </summary>
        [JsonIgnore] public double? Quantity => AvailableQuantity + (AllocatedQuantity ?? 0);

        private double _visualQuantity;

        public double VisualQuantity
        {
            get { return _visualQuantity; }
            set
            {
                if (_visualQuantity == value) return;
                _visualQuantity = value;
                NotifyOfPropertyChange(nameof(VisualQuantity));
            }
        }

        private bool _isArchived;
        
        public bool IsArchived
        {
            get { return _isArchived; }
            set
            {
                if (_isArchived == value) return;
                _isArchived = value;
                NotifyOfPropertyChange(nameof(IsArchived));
            }
        }

        private bool _imported;

        public bool Imported
        {
            get { return _imported; }
            set
            {
                if (_imported == value) return;
                _imported = value;
                NotifyOfPropertyChange(nameof(Imported));
            }
        }

        /// <summary>
        /// Any positive allocation marks the lot as started; null, 0 or a negative value do not.
        /// </summary>
        [JsonIgnore] public bool IsStarted => (AllocatedQuantity ?? 0) > 0;

        /// <summary>
        /// An unlimited lot is always available. A limited lot is available only with a quantity
        /// above 0, so 0 or a negative value makes it unavailable.
        /// </summary>
        [JsonIgnore] public bool IsAvailable => HasUnlimitedQuantity || (AvailableQuantity ?? 0) > 0;

        /// <summary>
        /// Constant false for every lot.
        /// </summary>
        [JsonIgnore] public bool HasHistoricalPrice => false;

        private int? _storageBinId;

        public int? StorageBinId
        {
            get => _storageBinId;
            set
            {
                if (_storageBinId == value) return;
                _storageBinId = value;
                // The bin id is part of DomainKey, and the bin's code and description appear in
                // ListViewDisplayValue and StorageBinDescription.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(StorageBinEntity));
                NotifyOfPropertyChange(nameof(StorageBinDescription));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange(nameof(StorageBinId));
            }
        }

        [JsonIgnore] public ListStorageBin StorageBinEntity => GetListObject<ListStorageBin>(StorageBinId);

        /// <summary>
        /// Null when the bin lookup gives null, including when no bin id is set and the lookup
        /// returns nothing for it.
        /// </summary>
        [JsonIgnore] public string StorageBinDescription => StorageBinEntity?.DescriptionOrNoDescriptionWithoutWhitespaces;

        [JsonIgnore]
        public override string ListViewDisplayValue
        {
            get
            {
                // Code and description always appear; the bin code, location and site description
                // are added only when they are non-empty. For example, code L1, description Wheat,
                // bin B2, no location and site North give "L1 - Wheat - B2 | North".
                return $"{Code} - {DescriptionOrNoDescription}{(string.IsNullOrEmpty(StorageBinEntity?.Code) ? string.Empty : " - " + StorageBinEntity?.Code)}{(string.IsNullOrEmpty(StorageLocation) ? string.Empty : " - " + StorageLocation)}{(string.IsNullOrEmpty(SiteDescription) ? string.Empty : " | " + SiteDescription)}";
            }
        }

        /// <summary>
        /// A started lot, meaning one with a positive allocation, reports its delete relations as
        /// overruled; CustomDeleteMessage supplies the token for lots with allocated quantity.
        /// </summary>
        [JsonIgnore] public bool DeleteRelationsAreOverruled => IsStarted;

        [JsonIgnore] public NorrorelTranslateToken CustomDeleteMessage => BestmixToken.ErrMsg_Lot_CannotDeleteLotWithAllocatedQuantity;

        private List<LotAnalysisOverviewRow> _analysisValues;

        public List<LotAnalysisOverviewRow> AnalysisValues
        {
            get => _analysisValues;
            set
            {
                // List does not override Equals, so this compares references. Assigning a new list
                // with the same items still notifies, while edits made inside the current list
                // raise nothing.
                if (Equals(_analysisValues, value)) return;
                _analysisValues = value;
                NotifyOfPropertyChange(nameof(AnalysisValues));
            }
        }
    }
}
