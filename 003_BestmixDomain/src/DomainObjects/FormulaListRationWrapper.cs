/*
 * Presents a ration as a row of the formula list. The wrapper holds only the ration id, and almost
 * every display, audit, permission and relation property reads through Ration, which loads the
 * ListRation on first use and caches it. The OverviewField, LookupEditField and ListviewField
 * attributes on those properties mark which values each view shows.
 * ConvertToObjectWithoutPermissions copies the domain key and code into the Unblocked properties
 * before it blanks the row. Of the members declared here, only UnblockedDomainKey and
 * UnblockedCode lack JsonIgnore; all other declared values are computed from the ration.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public class FormulaListRationWrapper : DomainObject, IListObject, IHasId, IHasAuditFields, IHasImage, ISecurityItem,
        ICanBeBlockedBySecurity, IOverwritable, IHasDomainKey, IMapsToDomainType, IHasDisplayValue, IHasDisplayToken,
        IHasListViewDisplayValue, IHasSecurityKey, IHasUnblockedDomainKeyAndCode,
        Bestmix.Domain.DomainObjectInterfaces.IHasCustomer, IHasCustomerId, IHasFolderId, IHasPermissionVersion,
        IHasAutomationId, ISupportPreviousSelection
    {
        /// <summary>
        /// Cached ration, filled by the Ration getter on its first read and reused after that.
        /// </summary>
        private ListRation _ration;
        private string _unblockedDomainKey;
        private string _unblockedCode;

        public FormulaListRationWrapper()
        {

        }

        /// <summary>
        /// The id goes into the base Id, which RationId and DomainKey read, so the row has a key
        /// without loading the ration.
        /// </summary>
        public FormulaListRationWrapper(int rationId)
            : this()
        {
            Id = rationId;
        }

        [JsonIgnore]
        [DomainKeyField(1)]
        public int RationId => Id;

        [JsonIgnore]
        public ListRation Ration
        {
            get
            {
                if (_ration == null)
                {
                    // If the lookup returns null, an empty ListRation is cached in its place. The
                    // delegating properties then never meet a null ration, and later reads do not
                    // retry the lookup.
                    _ration = GetListObject<ListRation>(RationId, true) ?? new ListRation();
                }
                return _ration;
            }
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(RationId);

        public string UnblockedDomainKey
        {
            get => _unblockedDomainKey;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so assigning the
                // current value raises no change notification.
                if (string.Equals(_unblockedDomainKey, value))
                {
                    return;
                }
                _unblockedDomainKey = value;
                NotifyOfPropertyChange(nameof(UnblockedDomainKey));
            }
        }

        public string UnblockedCode
        {
            get => _unblockedCode;
            set
            {
                if (string.Equals(_unblockedCode, value))
                {
                    return;
                }
                _unblockedCode = value;
                NotifyOfPropertyChange(nameof(UnblockedCode));
            }
        }

        [JsonIgnore]
        public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get
            {
                return Ration.BlockedBySecurity;
            }
            set
            {
                // Assigning the value the ration already reports is a no-op; any other value
                // throws, because the blocked state is only read from the ration.
                if (BlockedBySecurity == value)
                {
                    return;
                }
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get
            {
                return Ration.Permission;
            }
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
        public bool HasReadPermission => Ration.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Ration.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Ration.HasDeletePermission;

        [JsonIgnore]
        public string DisplayValueAsRelation => Ration.DisplayValueAsRelation;

        [JsonIgnore]
        public override string DisplayValue => Ration.DisplayValue;

        [JsonIgnore]
        [OverviewField(1)]
        [LookupEditField(1)]
        [ListviewField(1)]
        [FieldToken(nameof(BestmixToken.Field_Code))]
        public string Code => Ration.Code;

        [JsonIgnore]
        [OverviewField(2)]
        [LookupEditField(2)]
        [FieldToken(nameof(BestmixToken.Field_Description))]
        public string Description => Ration.DescriptionText;

        [JsonIgnore]
        public virtual string DescriptionOrNoDescription => Description.DescriptionOrNoDescription();

        [JsonIgnore]
        [OverviewField(3)]
        [LookupEditField(3)]
        [FieldToken(nameof(BestmixToken.Field_ExtendedDescription))]
        public string ExtendedDescription => Ration.ExtendedDescriptionText;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public int FolderId
        {
            get
            {
                return Ration.FolderId;
            }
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
        [OverviewField(4, new[] { nameof(ListFolder.DisplayValue) })]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        [JsonIgnore]
        public int SiteId => Ration.SiteId;

        [JsonIgnore]
        [OverviewField(11, new[] { nameof(DescriptionOrNoDescription) })]
        [LookupEditField(11, new[] { nameof(DescriptionOrNoDescription) })]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public ListSite Site => Ration.Site;

        [JsonIgnore]
        [ListviewField(11, ListViewFormatSetting.Tertiary)]
        public string SiteDescription => Site?.DescriptionOrNoDescription;

        [JsonIgnore]
        public int CustomerId
        {
            get
            {
                return Ration.CustomerId;
            }
            set
            {
                if (CustomerId == value)
                {
                    return;
                }
                // Same rule as BlockedBySecurity: the customer belongs to the ration, so only the
                // current value may be assigned.
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        [OverviewField(12, new[] { nameof(DescriptionOrNoDescription) })]
        [LookupEditField(12, new[] { nameof(DescriptionOrNoDescription) })]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public ListCustomer Customer => Ration.Customer;

        /// <summary>
        /// A CustomerId of -1 means no customer and gives an empty string. An empty string also
        /// results when the customer lookup or its description is null.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => (CustomerId == -1) ? "" : Customer?.DescriptionOrNoDescription ?? "";

        [JsonIgnore]
        [OverviewField(13, new[] { nameof(DescriptionOrNoDescription) })]
        [LookupEditField(13, new[] { nameof(DescriptionOrNoDescription) })]
        [FieldToken(nameof(BestmixToken.Field_Status))]
        public ListStatus Status => Ration.Status;

        /// <summary>
        /// Null when the ration has no status.
        /// </summary>
        [JsonIgnore]
        public string StatusDescriptionOrNoDescription => Ration?.Status?.DescriptionOrNoDescription;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Sequence))]
        [LookupEditField(14)]
        [OverviewField(14)]
        public int? Sequence => Ration.Sequence;

        [JsonIgnore]
        public int Version => Ration.Version;

        [JsonIgnore]
        public int? DisplayVersion => Ration.DisplayVersion;

        /// <summary>
        /// The translated abbreviation is followed directly by the number with no space, so
        /// DisplayVersion 3 gives the token text followed by "3". A null DisplayVersion gives an
        /// empty string.
        /// </summary>
        [JsonIgnore]
        public string VersionAbbreviation => DisplayVersion == null ? string.Empty : $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}";

        [JsonIgnore]
        [OverviewField(96)]
        [LookupEditField(96)]
        [FieldToken(nameof(BestmixToken.Field_ModifiedBy))]
        public override string ModifiedByUserName => Ration.ModifiedByUserName;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ModifiedOn))]
        [OverviewField(97)]
        [LookupEditField(97)]
        public override DateTime ModifiedOnLocalTime => Ration.ModifiedOnLocalTime;

        [JsonIgnore]
        [OverviewField(98)]
        [LookupEditField(98)]
        [FieldToken(nameof(BestmixToken.Field_CreatedBy))]
        public override string CreatedByUserName => Ration.CreatedByUserName;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_CreatedOn))]
        [OverviewField(99)]
        [LookupEditField(99)]
        public override DateTime CreatedOnLocalTime => Ration.CreatedOnLocalTime;

        /// <summary>
        /// Only -1 selects the General version; every other id, including 0, selects Customer.
        /// CustomerPermissionVersion then resolves that name back to the object through GetByName.
        /// </summary>
        [JsonIgnore]
        public string CustomerPermissionVersionName => CustomerId != -1 ? HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name;

        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion.Name;

        [JsonIgnore]
        public string ListViewDisplayValue
        {
            get
            {
                // The parts are joined with no separator, because each part carries its own
                // leading text. For example, code "R1", description "Pig", DisplayVersion 2, site
                // "North" and CustomerId -1 give "R1 - Pig - " + abbreviation + "2 | North".
                string empty = string.Empty;
                ReadOnlySpan<string> source =
                [
                Code + " - " + DescriptionOrNoDescription,
                DisplayVersion != null
                ? $" - {BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}"
                : string.Empty,
                " | " + Site?.DescriptionOrNoDescription,
                CustomerId == -1
                ? ""
                : " (" + Customer?.DescriptionOrNoDescription + ")"
            ];
                return string.Join(empty, source);
            }
        }

        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Ration.Name, Ration.DomainKey);

        [JsonIgnore]
        NorrorelImage IListObject.OverrideImage
        {
            // Forwards to the base property, so the interface and the base class share one stored
            // image.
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
            // Reading Code here loads the ration if it is not loaded yet. For a retrieval by id,
            // the Unblocked properties keep their earlier values.
            if (!forRetrievalById)
            {
                UnblockedDomainKey = DomainKey;
                UnblockedCode = Code;
            }

            Permission = Norrorel.Framework.Enums.EntityPermission.None;
            BlockedBySecurity = true;
        }
    }
}
