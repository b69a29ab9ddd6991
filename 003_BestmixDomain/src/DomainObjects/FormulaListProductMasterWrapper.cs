/*
 * Presents a product master, identified only by its id, as a list row for formula lists. The
 * underlying ListProductMaster is looked up once by that id and cached, and nearly every display,
 * audit, permission and lookup property reads straight from it. The wrapper's own state is the id,
 * the cached product master and the two Unblocked strings. Setters for values owned by the product
 * master accept only the value it already has: they return or raise change notifications, and some
 * throw NotSupportedException for any other value.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
#pragma warning disable 1591

namespace Bestmix.Domain.DomainObjects
{
    public class FormulaListProductMasterWrapper : DomainObject, IListObject, IHasId, IHasAuditFields, IHasImage,
        ISecurityItem, ICanBeBlockedBySecurity, IOverwritable, IHasDomainKey, IMapsToDomainType, IHasDisplayValue,
        IHasDisplayToken, IHasListViewDisplayValue, IHasSecurityKey, IHasUnblockedDomainKeyAndCode,
        IHasCustomer, IHasCustomerId, IHasFolderId, IHasPermissionVersion, IHasAutomationId, ICanHaveOverviewObject
    {
        public FormulaListProductMasterWrapper()
        {
        }

        /// <summary>
        /// The id is the wrapper's only identity; ProductMasterId, DomainKey and the product master
        /// lookup are all derived from it.
        /// </summary>
        public FormulaListProductMasterWrapper(int productMasterId)
        {
            Id = productMasterId;
        }

        /// <summary>
        /// Marked as domain key field 1, so the domain key is built from this id, which simply
        /// mirrors Id.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(1)]
        public int ProductMasterId => Id;

        /// <summary>
        /// The ??= caches the first lookup for the wrapper's lifetime, so later changes to the
        /// stored product master are not picked up. If the lookup returns null, an empty
        /// ListProductMaster is cached instead, so the many properties below that dereference
        /// ProductMaster never hit a null.
        /// </summary>
        [JsonIgnore]
        public ListProductMaster ProductMaster => _productMaster ??=
            GetListObject<ListProductMaster>(ProductMasterId) ?? new ListProductMaster();

        [JsonIgnore]
        private ListProductMaster _productMaster;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ProductMasterId);

        /// <summary>
        /// Holds the domain key captured by ConvertToObjectWithoutPermissions. The setter compares
        /// ordinally with static String.Equals, which also handles null, and raises a change
        /// notification only when the value really differs.
        /// </summary>
        public string UnblockedDomainKey
        {
            get => _unblockedDomainKey;
            set
            {
                if (String.Equals(_unblockedDomainKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                _unblockedDomainKey = value;

                NotifyOfPropertyChange(nameof(UnblockedDomainKey));
            }
        }

        private string _unblockedDomainKey;

        /// <summary>
        /// Same pattern as UnblockedDomainKey, holding the code captured when the row is blanked.
        /// </summary>
        public string UnblockedCode
        {
            get => _unblockedCode;
            set
            {
                if (String.Equals(_unblockedCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _unblockedCode = value;

                NotifyOfPropertyChange(nameof(UnblockedCode));
            }
        }

        private string _unblockedCode;

        /// <summary>
        /// The wrapper has no security key of its own; its permission flags come from the product
        /// master.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        /// <summary>
        /// Reads from the product master. Assigning the current value returns quietly; any other
        /// value throws, because the wrapper cannot change the product master's state.
        /// </summary>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => ProductMaster.BlockedBySecurity;
            set
            {
                if (BlockedBySecurity == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads from the product master. The setter stores nothing; when the value differs it only
        /// raises a change notification.
        /// </summary>
        [JsonIgnore]
        public EntityPermission Permission
        {
            get => ProductMaster.Permission;
            set
            {
                if (Permission == value)
                {
                    return;
                }

                NotifyOfPropertyChange(nameof(Permission));
            }
        }

        [JsonIgnore]
        public bool HasReadPermission => ProductMaster.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => ProductMaster.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => ProductMaster.HasDeletePermission;

        [JsonIgnore]
        public string DisplayValueAsRelation => ProductMaster.DisplayValueAsRelation;

        [JsonIgnore]
        public override string DisplayValue => ProductMaster.DisplayValue;

        [JsonIgnore]
        [FieldToken("Field_Code")]
        [OverviewField(1.0)]
        [ListviewField(1.0)]
        [LookupEditField(1.0)]
        public string Code => ProductMaster.Code;

        [JsonIgnore]
        [FieldToken("Field_Description")]
        [OverviewField(2.0)]
        [LookupEditField(2.0)]
        public string Description => ProductMaster.DescriptionText;

        [JsonIgnore]
        public virtual string DescriptionOrNoDescription => Description.DescriptionOrNoDescription();

        [JsonIgnore]
        [FieldToken("Field_ExtendedDescription")]
        [OverviewField(3.0)]
        [LookupEditField(3.0)]
        public string ExtendedDescription => ProductMaster.ExtendedDescriptionText;

        /// <summary>
        /// The setter stores nothing. When the value differs, it notifies both Folder and FolderId,
        /// because Folder is looked up from FolderId.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Folder")]
        public int FolderId
        {
            get => ProductMaster.FolderId;
            set
            {
                if (FolderId == value)
                {
                    return;
                }

                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Folder")]
        [OverviewField(4.0, nameof(DisplayValue))]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId);

        [JsonIgnore]
        public int SiteId => ProductMaster.SiteId;

        [JsonIgnore]
        [FieldToken("Field_Site")]
        [OverviewField(11.0, nameof(DescriptionOrNoDescription))]
        [LookupEditField(11.0, nameof(DescriptionOrNoDescription))]
        public ListSite Site => ProductMaster.Site;

        /// <summary>
        /// Null-conditional, so a missing site yields null rather than an exception.
        /// </summary>
        [JsonIgnore]
        [ListviewField(11.0, ListViewFormatSetting.ShortText)]
        public string SiteDescription => Site?.DescriptionOrNoDescription;

        [JsonIgnore]
        public int CustomerId
        {
            get => ProductMaster.CustomerId;
            set
            {
                if (CustomerId == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Customer")]
        [OverviewField(12.0, nameof(DescriptionOrNoDescription))]
        [LookupEditField(12.0, nameof(DescriptionOrNoDescription))]
        public ListCustomer Customer => ProductMaster.Customer;

        /// <summary>
        /// Returns an empty string when CustomerId is -1 or when the customer or its description is
        /// null.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => CustomerId != -1 ? Customer?.DescriptionOrNoDescription ?? "" : "";

        [JsonIgnore]
        public string StatusDescriptionOrNoDescription => ProductMaster.Status?.DescriptionOrNoDescription;

        /// <summary>
        /// Compared with object.Equals so that two nulls count as equal; any real change throws.
        /// </summary>
        [JsonIgnore]
        public int? AnimalTypeId
        {
            get => ProductMaster.AnimalTypeId;
            set
            {
                if (Equals(AnimalTypeId, value))
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        [FieldToken("Field_AnimalType")]
        [OverviewField(13.0, nameof(DescriptionOrNoDescription))]
        [LookupEditField(13.0, nameof(DescriptionOrNoDescription))]
        public ListAnimalType AnimalType => ProductMaster.AnimalType;

        [JsonIgnore]
        [FieldToken("Field_ArticleCode")]
        [LookupEditField(14.0)]
        [OverviewField(14.0)]
        public string ArticleCode => ProductMaster?.ArticleCode;

        [JsonIgnore]
        [FieldToken("Field_ArticleDescription")]
        [LookupEditField(15)]
        [OverviewField(15)]
        public string ArticleDescription => ProductMaster?.ArticleDescription;
        
        [JsonIgnore]
        [FieldToken("Field_ModifiedBy")]
        [OverviewField(96)]
        [LookupEditField(96)]
        public override string ModifiedByUserName => ProductMaster.ModifiedByUserName;

        [JsonIgnore]
        [FieldToken("Field_ModifiedOn")]
        [OverviewField(97)]
        [LookupEditField(97)]
        public override System.DateTime ModifiedOnLocalTime => ProductMaster.ModifiedOnLocalTime;

        [JsonIgnore]
        [FieldToken("Field_CreatedBy")]
        [OverviewField(98)]
        [LookupEditField(98)]
        public override string CreatedByUserName => ProductMaster.CreatedByUserName;

        [JsonIgnore]
        [FieldToken("Field_CreatedOn")]
        [OverviewField(99)]
        [LookupEditField(99)]
        public override System.DateTime CreatedOnLocalTime => ProductMaster.CreatedOnLocalTime;

        [JsonIgnore]
        public string DebugValue => ProductMaster.DebugValue;

        /// <summary>
        /// A CustomerId of -1 selects the General version name; any other id selects Customer.
        /// </summary>
        [JsonIgnore]
        public string CustomerPermissionVersionName =>
            CustomerId != -1 ? HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name;

        /// <summary>
        /// Turns the chosen name back into its version object through GetByName, so
        /// PermissionVersionName ends up being that same name.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion =>
            HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion.Name;

        /// <summary>
        /// For example, with code A1, description Mix, site description North and CustomerId 5
        /// whose customer description is Farm, this yields "A1 - Mix | North (Farm)". With
        /// CustomerId -1 it yields "A1 - Mix | North".
        /// </summary>
        [JsonIgnore]
        public string ListViewDisplayValue =>
            $"{Code} - {DescriptionOrNoDescription} | {Site?.DescriptionOrNoDescription}" +
            (CustomerId != -1 ? " (" + Customer?.DescriptionOrNoDescription + ")" : "");

        /// <summary>
        /// Built from the product master's domain type name and its own domain key, so the
        /// automation id matches the one used for the product master row itself.
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.ProductMaster.Name,
            ProductMaster.DomainKey);

        /// <summary>
        /// Explicit IListObject implementation that reads and writes the base class's OverrideImage
        /// unchanged.
        /// </summary>
        NorrorelImage IListObject.OverrideImage
        {
            get => base.OverrideImage;
            set => base.OverrideImage = value;
        }

        /// <summary>
        /// Blanks the row for a user without access: it is marked blocked with no permission, and its
        /// domain key and code are kept in the Unblocked properties (not for a row made up only to
        /// answer a retrieval by id).
        /// </summary>
        void IListObject.ConvertToObjectWithoutPermissions(bool forRetrievalById)
        {
            // The key and code are copied before blocking, and only for rows not made up for a
            // retrieval by id.
            if (!forRetrievalById)
            {
                UnblockedDomainKey = DomainKey;
                UnblockedCode = Code;
            }

            // Both assignments go through the wrapper's setters, which compare against the product
            // master's current values before doing anything.
            Permission = Norrorel.Framework.Enums.EntityPermission.None;
            BlockedBySecurity = true;
        }
    }
}
