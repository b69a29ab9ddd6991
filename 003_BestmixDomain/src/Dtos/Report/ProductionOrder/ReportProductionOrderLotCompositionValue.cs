/*
 * Holds one lot row of a production order's lot composition as a blob value. It combines stored
 * lot, storage, quantity, packaging and visual limit fields with read-only views that are looked
 * up from stored identifiers. Each setter ignores a value equal to the current one. Otherwise it
 * stores the value and raises a change notification for the property and for every computed
 * property that reads it, so bound views refresh when MaterialId, MaterialTypeName, LotId,
 * LotPackagingId or AllocatedQuantity change. The computed views are marked JsonIgnore, so they
 * are never written to JSON and are rebuilt from the identifiers on each read. VisualPrice is the
 * only getter that depends on the current permission set.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Security;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Core;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjectInterfaces;





namespace Bestmix.Domain.Dtos.Report.ProductionOrder
{
    public class ReportProductionOrderLotCompositionValue : BlobValue
    {
        /// <summary>
        /// Within this class each backing field is assigned only inside its property setter, so
        /// every change passes the equality check and raises its notifications.
        /// </summary>
        private int _materialId;
        private string? _materialTypeName;
        private int _lotId;
        private string _code;
        private string _internalReference;
        private string _storageBin;
        private string _storageLocation;

        private double? _visualAmountPercentage;
        private double? _visualMinimum;
        private double? _visualMaximum;
        private double? _visualMinimumQuantity;
        private double? _visualMaximumQuantity;
        private double? _visualMinimumBatch;
        private double? _visualMaximumBatch;
        private int? _lotPackagingId;
        private double? _packagingSize;
        private string _status;
        private bool _hasUnlimitedQuantity;
        private double? _allocatedQuantity;
        private double? _quantityPerBatch;
        private double? _availableQuantity;
        private DateTime? _shelfLifeDate;
        public double? _visualPrice;
        private bool _ignoreCompletePackaging;
        private string _formattedDM;
        private string _percentageDM;
        private string _externalReference;
        private string _articleType;

        /// <summary>
        /// The key is built from the material alone, MaterialId then MaterialTypeName. Two rows for
        /// different lots of the same material therefore give the same key, because LotId is not
        /// part of it.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey( MaterialId, MaterialTypeName);

        /// <summary>
        /// The material is found by taking the domain type named by MaterialTypeName, then looking
        /// up its ListObjectType with MaterialId. The as cast gives null when the object found is
        /// not an IMaterial. Every Material* view below reads through this property.
        /// </summary>
        [JsonIgnore] public Bestmix.Domain.DomainObjectInterfaces.IMaterial Material => GetListObject(MaterialType.ListObjectType, MaterialId) as Bestmix.Domain.DomainObjectInterfaces.IMaterial;


        /// <summary>
        /// A new id invalidates the key and every material-derived view. Each dependent name is
        /// notified first, and MaterialId itself last.
        /// </summary>
        [DomainKeyField(1)]
        public int MaterialId
        {
            get { return _materialId; }
            set
            {
                if (_materialId == value)
                    return;

                _materialId = value;
                NotifyOfPropertyChange( "DomainKey");
                NotifyOfPropertyChange( "Material");
                NotifyOfPropertyChange("MaterialCode");
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("MaterialExtendedDescription");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange( "MaterialCustomer");
                NotifyOfPropertyChange("MaterialSite");
                NotifyOfPropertyChange("MaterialId");
            }
        }
        /// <summary>
        /// A real change notifies the same dependents as MaterialId plus MaterialType, which the id
        /// setter leaves out because MaterialType depends only on the name.
        /// </summary>
        [DomainKeyField(2)][EnumNameField("MaterialType")]
        public string? MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                // The comparison ignores case with the invariant culture. Setting "abc" over "ABC"
                // counts as no change, so the stored casing stays "ABC" and nothing is notified.
                if (string.Equals(_materialTypeName, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _materialTypeName = value;
                NotifyOfPropertyChange( "DomainKey");
                NotifyOfPropertyChange( "MaterialType");
                NotifyOfPropertyChange( "Material");
                NotifyOfPropertyChange("MaterialCode");
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("MaterialExtendedDescription");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange( "MaterialCustomer");
                NotifyOfPropertyChange("MaterialSite");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }
        /// <summary>
        /// The type is looked up by name on every read rather than cached, so it follows the
        /// current MaterialTypeName.
        /// </summary>
        [JsonIgnore] public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// The lot is resolved from LotId on each read. Description and ExtendedDescription
        /// dereference it directly, so they need LotId to resolve to a lot.
        /// </summary>
        [JsonIgnore] public ListLot Lot => GetListObject<ListLot>(LotId, true);
        /// <summary>
        /// The lot id feeds Lot and both lot descriptions, which is why those three names are
        /// notified as well.
        /// </summary>
        public int LotId
        {
            get { return _lotId; }
            set
            {
                if (_lotId == value)
                    return;

                _lotId = value;
                NotifyOfPropertyChange( "Lot");
                NotifyOfPropertyChange( "Description");
                NotifyOfPropertyChange("ExtendedDescription");
                NotifyOfPropertyChange("LotId");
            }
        }
        /// <summary>
        /// Like the other string setters here, equality ignores case. Changing "ab1" to "AB1" is
        /// dropped, and the stored text keeps its old casing.
        /// </summary>
        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _code = value;
                NotifyOfPropertyChange("Code");
            }
        }
        /// <summary>
        /// These descriptions come from the lot; the material's own descriptions are the
        /// MaterialDescription views further down.
        /// </summary>
        [JsonIgnore] public IMultiLanguageTextRead Description => Lot.Description;
        [JsonIgnore] public IMultiLanguageTextRead ExtendedDescription => Lot.ExtendedDescription;
        public string InternalReference
        {
            get { return _internalReference; }
            set
            {
                if (string.Equals(_internalReference, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _internalReference = value;
                NotifyOfPropertyChange("InternalReference");
            }
        }
        public string StorageBin
        {
            get { return _storageBin; }
            set
            {
                if (string.Equals(_storageBin, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _storageBin = value;
                NotifyOfPropertyChange("StorageBin");
            }
        }
        public string StorageLocation
        {
            get { return _storageLocation; }
            set
            {
                if (string.Equals(_storageLocation, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _storageLocation = value;
                NotifyOfPropertyChange("StorageLocation");
            }
        }

        ///
        /// Material properties
        ///
        [JsonIgnore] public string MaterialCode => Material.Code;
        /// <summary>
        /// Each material view reads Material afresh, so it reflects the current MaterialId and
        /// MaterialTypeName. These are the names that the two key setters notify.
        /// </summary>
        [JsonIgnore] public IMultiLanguageTextRead MaterialDescription => Material.Description;
        [JsonIgnore] public IMultiLanguageTextRead MaterialExtendedDescription => Material.ExtendedDescription;
        /// <summary>
        /// Version is null rather than an error when the material does not implement IHasVersion,
        /// because of the as cast and the null-conditional access.
        /// </summary>
        [JsonIgnore] public Int32? Version =>  (Material as IHasVersion)?.Version;
        /// <summary>
        /// The customer and site ids are taken only from materials that implement the matching
        /// interface. Otherwise a null id is passed to GetListObject.
        /// </summary>
        [JsonIgnore] public ListCustomer MaterialCustomer => GetListObject<ListCustomer>((Material as Bestmix.Domain.DomainObjectInterfaces.IHasCustomer)?.CustomerId, true);
        [JsonIgnore] public ListSite MaterialSite => GetListObject<ListSite>((Material as Bestmix.Domain.DomainObjectInterfaces.IHasSite)?.SiteId, true);

        //proporties used for visual lot packaging
        public double? VisualAmountPercentage
        {
            get { return _visualAmountPercentage; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a number as
                // different, so clearing a set value to null still stores it and notifies. Numbers
                // are compared exactly: 10.0 against 10.000001 counts as a change. Every nullable
                // setter below uses the same check.
                if (Nullable.Equals(_visualAmountPercentage, value)) return;
                _visualAmountPercentage = value;
                NotifyOfPropertyChange("VisualAmountPercentage");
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
        public double? VisualMinimumQuantity
        {
            get { return _visualMinimumQuantity; }
            set
            {
                if (Nullable.Equals(_visualMinimumQuantity, value)) return;
                _visualMinimumQuantity = value;
                NotifyOfPropertyChange("VisualMinimumQuantity");
            }
        }
        public double? VisualMaximumQuantity
        {
            get { return _visualMaximumQuantity; }
            set
            {
                if (Nullable.Equals(_visualMaximumQuantity, value)) return;
                _visualMaximumQuantity = value;
                NotifyOfPropertyChange("VisualMaximumQuantity");
            }
        }
        public double? VisualMinimumBatch
        {
            get { return _visualMinimumBatch; }
            set
            {
                if (Nullable.Equals(_visualMinimumBatch, value)) return;
                _visualMinimumBatch = value;
                NotifyOfPropertyChange("VisualMinimumBatch");
            }
        }
        public double? VisualMaximumBatch
        {
            get { return _visualMaximumBatch; }
            set
            {
                if (Nullable.Equals(_visualMaximumBatch, value)) return;
                _visualMaximumBatch = value;
                NotifyOfPropertyChange("VisualMaximumBatch");
            }
        }

        
        /// <summary>
        /// LotPackaging is notified together with the id because that view is resolved from this id
        /// on every read.
        /// </summary>
        public int? LotPackagingId
        {
            get { return _lotPackagingId; }
            set
            {
                if (Nullable.Equals(_lotPackagingId, value)) return;
                _lotPackagingId = value;
                NotifyOfPropertyChange("LotPackaging");
                NotifyOfPropertyChange("LotPackagingId");
            }
        }

        [JsonIgnore]
        public ListLotPackaging LotPackaging => GetListObject<ListLotPackaging>(LotPackagingId, true);

        public double? PackagingSize
        {
            get { return _packagingSize; }
            set
            {
                if (Nullable.Equals(_packagingSize, value)) return;
                _packagingSize = value;
                NotifyOfPropertyChange("PackagingSize");
            }
        }
        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _status = value;
                NotifyOfPropertyChange("Status");
            }
        }
        public bool HasUnlimitedQuantity
        {
            get { return _hasUnlimitedQuantity; }
            set
            {
                if(_hasUnlimitedQuantity == value) return;
                _hasUnlimitedQuantity = value;
                NotifyOfPropertyChange("HasUnlimitedQuantity");
            }
        }
        /// <summary>
        /// Allocated is computed from this value, so it is notified as well. For example, going
        /// from 0 to 5 flips Allocated from false to true.
        /// </summary>
        public double? AllocatedQuantity
        {
            get { return _allocatedQuantity; }
            set
            {
                if (Nullable.Equals(_allocatedQuantity, value)) return;
                _allocatedQuantity = value;
                NotifyOfPropertyChange("Allocated");
                NotifyOfPropertyChange("AllocatedQuantity");
            }
        }
        public double? QuantityPerBatch
        {
            get { return _quantityPerBatch; }
            set
            {
                if (Nullable.Equals(_quantityPerBatch, value)) return;
                _quantityPerBatch = value;
                NotifyOfPropertyChange("QuantityPerBatch");
            }
        }
        public double? AvailableQuantity
        {
            get { return _availableQuantity; }
            set
            {
                if (Nullable.Equals(_availableQuantity, value)) return;
                _availableQuantity = value;
                NotifyOfPropertyChange("AvailableQuantity");
            }
        }
        /// <summary>
        /// The result is true only for a positive quantity. Null, 0 and negative values all give
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool Allocated => AllocatedQuantity != null  && AllocatedQuantity > 0;
        public DateTime? ShelfLifeDate
        {
            get { return _shelfLifeDate; }
            set
            {
                if (Nullable.Equals(_shelfLifeDate, value)) return;
                _shelfLifeDate = value;
                NotifyOfPropertyChange("ShelfLifeDate");
            }
        }

        /// <summary>
        /// The getter returns null whenever PermissionSet.Current.ShowPrices is false. The setter
        /// and its equality check work on the stored field, so a stored 12.5 reads back as null for
        /// a user without price rights but is kept intact. The property is not JsonIgnore, so
        /// serialization also reads it through this getter, and the permission in effect while
        /// serializing decides whether a price is written.
        /// </summary>
        public double? VisualPrice
        {
            get => PermissionSet.Current.ShowPrices ? _visualPrice : null;
            set
            {
                if (Nullable.Equals(_visualPrice, value)) return;
                _visualPrice = value;
                NotifyOfPropertyChange("VisualPrice");
            }
        }
        public bool IgnoreCompletePackaging
        {
            get => _ignoreCompletePackaging;
            set
            {
                if(_ignoreCompletePackaging == value) return;
                _ignoreCompletePackaging = value;
                NotifyOfPropertyChange("IgnoreCompletePackaging");
            }
        }

        public string FormattedDM
        {
            get => _formattedDM;
            set
            {
                if (string.Equals(_formattedDM, value, StringComparison.InvariantCultureIgnoreCase)) return;
                _formattedDM = value;
                NotifyOfPropertyChange("FormattedDM");
            }
        }
        public string PercentageDM
        {
            get => _percentageDM;
            set
            {
                if (string.Equals(_percentageDM, value, StringComparison.InvariantCultureIgnoreCase)) return;
                _percentageDM = value;
                NotifyOfPropertyChange("PercentageDM");
            }
        }
        public string ExternalReference
        {
            get => _externalReference;
            set
            {
                if (string.Equals(_externalReference, value, StringComparison.InvariantCultureIgnoreCase)) return;
                _externalReference = value;
                NotifyOfPropertyChange("ExternalReference");
            }
        }
        public string ArticleType
        {
            get => _articleType;
            set
            {
                if (string.Equals(_articleType, value, StringComparison.InvariantCultureIgnoreCase)) return;
                _articleType = value;
                NotifyOfPropertyChange("ArticleType");
            }
        }
    }
}
