using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects
{
	/// <summary>
	/// Class <see cref="User"/> contains all data for an user who can use this system
	/// </summary>
    [DatabaseTable(@"S_USER", NorrorelSite.Supply, DatabaseBundle.Secondary, DomainTypes.BestmixDomainTypeRefMapIdEnum.User, ListObjectNames.User, AuditType.ForeignKeyForCreatedAndModified)]
    [Translate]
    public sealed class User : DomainObject,
        IUserWithSecurityRoles,
        IHasFolder,
        IHasSupplier
	{
        /// <summary>
        /// Folder key
        /// </summary>
        private int opv;

        /// <summary>
        /// Code or login of the user
        /// </summary>
        private string opw;

        /// <summary>
        /// Original code or login of the user
        /// </summary>
        private string opx;

        /// <summary>
        /// Name or description  of the user
        /// </summary>
        private string opy;

        /// <summary>
        /// Organization of the user
        /// </summary>
        private string opz;

        /// <summary>
        /// Whether active is true
        /// </summary>
        private bool oqa;

        /// <summary>
        /// When inactive
        /// </summary>
        private DateTime? oqb;

        /// <summary>
        /// Subscription plan of user
        /// </summary>
        private string oqc;

        /// <summary>
        /// List of Approval roles this user belongs to
        /// </summary>
        private BelongsToApprovalRoleValueCollection oqd;

        /// <summary>
        /// List of Security roles this user belongs to
        /// </summary>
        private BelongsToSecurityRoleValueCollection oqe;

        /// <summary>
        /// Address line 1
        /// </summary>
        private string oqf;

        /// <summary>
        /// Address line 2
        /// </summary>
        private string oqg;

        /// <summary>
        /// Address line 3
        /// </summary>
        private string oqh;

        /// <summary>
        /// Address line 4
        /// </summary>
        private string oqi;

        /// <summary>
        /// City
        /// </summary>
        private string oqj;

        /// <summary>
        /// State
        /// </summary>
        private string oqk;

        /// <summary>
        /// Country
        /// </summary>
        private string oql;

        /// <summary>
        /// Zip code
        /// </summary>
        private string oqm;

        /// <summary>
        /// Phone number
        /// </summary>
        private string oqn;

        /// <summary>
        /// Mobile phone number
        /// </summary>
        private string oqo;

        /// <summary>
        /// Email
        /// </summary>
        private string oqp;

        /// <summary>
        /// Website
        /// </summary>
        private string oqq;

        /// <summary>
        /// Representative name
        /// </summary>
        private string oqr;

        /// <summary>
        /// Representative email
        /// </summary>
        private string oqs;

        /// <summary>
        /// Representative phone number
        /// </summary>
        private string oqt;


        /// <summary>
        /// Name of status
        /// </summary>
        private string oqu;

        private Guid? oqv;

        private Guid? oqw;

        public User()
        {
            // Both role collections are created here because the role id lists and the add and
            // remove methods dereference them without a null check.
            BelongsToSecurityRoles = new BelongsToSecurityRoleValueCollection();
            BelongsToApprovalRoles = new BelongsToApprovalRoleValueCollection();

            // Every new user starts in the default status; without this StatusName would be null
            // and Status would be looked up from null.
            Status = UserStatus.Default;
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>
		/// Folder key of folder belonging to this user
		/// </summary>
		[Browsable(false)]
        [ProtectedField, ReadOnlyForExistingEntity, RequiredField, DatabaseField, AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public int FolderId
        {
            get { return opv; }
            set
            {
                // FolderId also drives SecurityKey and Folder, so those are notified along with
                // it.
                if (opv == value)
                    return;

                opv = value;
                // SecurityKey is built from FolderId, so a folder change alters the security key.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        [JsonIgnore]
        [OverviewField(4, nameof(DisplayValue))]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId);

        /// <summary>
        /// Code or login of the user
        /// </summary>
        [DomainKeyField(1)]
        [RequiredField, MaxLength(255), DatabaseField, AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Login))]
        public string Code
        {
            get { return opw; }
            set
            {
                // Case-insensitive comparison means changing only the casing of a login is
                // ignored: the old casing stays and nothing is notified. All string setters below
                // follow the same rule.
                if (string.Equals(opw, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                opw = value;
                // The domain key and display value are both built from Code, so their bindings
                // must be refreshed too.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        /// <summary>
        /// Original code or login of the user
        /// </summary>
        public string OriginalCode
        {
            get { return opx; }
            set
            {
                if (string.Equals(opx, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                opx = value;
                NotifyOfPropertyChange(nameof(OriginalCode));
            }
        }

        /// <summary>
        /// Name or description  of the user
        /// </summary>
        [RequiredField, MaxLength(255), DatabaseField, AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Name))]
        [OverviewField(2)]
        [LookupEditField(2)]
        public string Name
        {
            get { return opy; }
            set
            {
                if (string.Equals(opy, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                opy = value;
                // DisplayValue prefers Name, so a name change must refresh it.
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Name));
            }
        }

        /// <summary>
        /// Organization of the user
        /// </summary>
        [DatabaseField, AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Organization))]
        [OverviewField(10)]
        public string Organisation
        {
            get { return opz; }
            set
            {
                if (string.Equals(opz, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                opz = value;
                NotifyOfPropertyChange(nameof(Organisation));
            }
        }

        /// <summary>
        /// Whether active is true
        /// </summary>
        [DatabaseField, AlwaysAvailableField]
        public bool Active
        {
            get { return oqa; }
            set
            {
                if (oqa == value)
                    return;

                oqa = value;
                NotifyOfPropertyChange(nameof(Active));
            }
        }

        /// <summary>
        /// When inactive
        /// </summary>
        [DatabaseField]
        public DateTime? InactiveSince
        {
            get { return oqb; }
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty date
                // raises nothing.
                if (Nullable.Equals(oqb, value))
                    return;

                oqb = value;
                NotifyOfPropertyChange(nameof(InactiveSince));
            }
        }

        [JsonIgnore]
        public bool SystemUser => Id < 0;

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // Fallback order: Name, then Code, then the translated "no name" token; an empty
                // string counts as missing.
                if (!Name.IsNullOrEmpty())
                    return Name;

                if (!Code.IsNullOrEmpty())
                    return Code;

                return NorrorelTranslateToken.NoName.TokenTranslatedValue;
            }
        }

        /// <summary>
        /// Subscription plan of user
        /// </summary>
        [RequiredField]
        public string SubscriptionPlanCode
        {
            get { return oqc; }
            set
            {
                if (string.Equals(oqc, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqc = value;
                NotifyOfPropertyChange(nameof(SubscriptionPlanCode));
            }
        }

        [DatabaseField, RefMapId((short)RefMappingIdentifier.UserBelongsToApprovalRole)]
        public BelongsToApprovalRoleValueCollection BelongsToApprovalRoles
        {
            get { return oqd; }
            set
            {
                // Equals on the collections decides whether a new one is taken; when it reports
                // equality the assignment is ignored and no notification is raised.
                if (Equals(oqd, value))
                    return;

                oqd = value;
                // The id list is computed from the collection, so it is notified whenever the
                // collection is replaced; changes made through Add or Remove on the collection do
                // not pass through here.
                NotifyOfPropertyChange(nameof(BelongsToApprovalRoleIds));
                NotifyOfPropertyChange(nameof(BelongsToApprovalRoles));
            }
        }

        /// <summary>
        /// List of Approval roles this user belongs to
        /// </summary>
        [JsonIgnore]
        public List<int> BelongsToApprovalRoleIds => BelongsToApprovalRoles.Select(x => x.ApprovalRoleId).ToList();

        public void AddApprovalRole(int roleId)
        {
            // No duplicate check is made; calling this twice with the same id stores two entries.
            BelongsToApprovalRoles.Add(new BelongsToApprovalRoleValue { ApprovalRoleId = roleId });
        }

        public void RemoveApprovalRole(int roleId)
        {
            // AddApprovalRole does not stop duplicates, so every entry with this role id is
            // removed.
            foreach (var x in BelongsToApprovalRoles.Where(r => r.ApprovalRoleId == roleId).ToList())
            {
                BelongsToApprovalRoles.Remove(x);
            }
        }

        [DatabaseField, RefMapId((short)RefMappingIdentifier.UserBelongsToSecurityRole)]
        public BelongsToSecurityRoleValueCollection BelongsToSecurityRoles
        {
            get { return oqe; }
            set
            {
                if (Equals(oqe, value))
                    return;

                oqe = value;
                // The id list is computed from the collection, so it is notified when the
                // collection is replaced.
                NotifyOfPropertyChange(nameof(BelongsToSecurityRoleIds));
                NotifyOfPropertyChange(nameof(BelongsToSecurityRoles));
            }
        }

        /// <summary>
        /// List of Security roles this user belongs to
        /// </summary>
        [JsonIgnore]
        public List<int> BelongsToSecurityRoleIds => BelongsToSecurityRoles.Select(x => x.SecurityRoleId).ToList();

        public void AddSecurityRole(int roleId)
        {
            // No duplicate check is made here either.
            BelongsToSecurityRoles.Add(new BelongsToSecurityRoleValue { SecurityRoleId = roleId });
        }

        public void RemoveSecurityRole(int roleId)
        {
            // Same rule as for approval roles: AddSecurityRole allows duplicates, so every entry
            // with this security role id is removed.
            foreach (var x in BelongsToSecurityRoles.Where(r => r.SecurityRoleId == roleId).ToList())
            {
                BelongsToSecurityRoles.Remove(x);
            }
        }

        /// <summary>
        /// can this user login to Norrorel (may be used for services login later on as well)
        /// </summary>
        /// <returns>true if user can login</returns>
        public bool LogonAllowed()
        {
            // Only the Deleted status blocks logon; Active, InactiveSince and every other status
            // do not affect this result. The comparison is ordinal and case-sensitive, although
            // the StatusName setter treats names that differ only in case as equal, so a value
            // kept with other casing would still be allowed to log on.
            return StatusName != UserStatus.Deleted.Name;
        }

        /// <summary>
        /// Address line 1
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Address))]
        [AlwaysAvailableField]
        public string Address1
        {
            get { return oqf; }
            set
            {
                if (string.Equals(oqf, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqf = value;
                NotifyOfPropertyChange(nameof(Address1));
            }
        }

        /// <summary>
        /// Address line 2
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Address))]
        [AlwaysAvailableField]
        public string Address2
        {
            get { return oqg; }
            set
            {
                if (string.Equals(oqg, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqg = value;
                NotifyOfPropertyChange(nameof(Address2));
            }
        }

        /// <summary>
        /// Address line 3
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Address))]
        [AlwaysAvailableField]
        public string Address3
        {
            get { return oqh; }
            set
            {
                if (string.Equals(oqh, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqh = value;
                NotifyOfPropertyChange(nameof(Address3));
            }
        }

        /// <summary>
        /// Address line 4
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Address))]
        [AlwaysAvailableField]
        public string Address4
        {
            get { return oqi; }
            set
            {
                if (string.Equals(oqi, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqi = value;
                NotifyOfPropertyChange(nameof(Address4));
            }
        }

        /// <summary>
        /// Whole address in one string
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Address))]
        [AlwaysAvailableField]
        public string FullAddress => SupplierHelper.FullAddress(this);

        /// <summary>
        /// City
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_City))]
        [AlwaysAvailableField]
        public string City
        {
            get { return oqj; }
            set
            {
                if (string.Equals(oqj, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqj = value;
                NotifyOfPropertyChange(nameof(City));
            }
        }

        /// <summary>
        /// State
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_State))]
        [AlwaysAvailableField]
        public string State
        {
            get { return oqk; }
            set
            {
                if (string.Equals(oqk, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqk = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        /// <summary>
        /// Country
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Country))]
        [AlwaysAvailableField]
        public string Country
        {
            get { return oql; }
            set
            {
                if (string.Equals(oql, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oql = value;
                NotifyOfPropertyChange(nameof(Country));
            }
        }

        /// <summary>
        /// Zip code
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ZipCode))]
        [AlwaysAvailableField]
        public string ZipCode
        {
            get { return oqm; }
            set
            {
                if (string.Equals(oqm, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqm = value;
                NotifyOfPropertyChange(nameof(ZipCode));
            }
        }

        /// <summary>
        /// Phone number
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_PhoneNumber))]
        [AlwaysAvailableField]
        public string PhoneNumber
        {
            get { return oqn; }
            set
            {
                if (string.Equals(oqn, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqn = value;
                NotifyOfPropertyChange(nameof(PhoneNumber));
            }
        }

        /// <summary>
        /// Mobile phone number
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_MobilePhoneNumber))]
        [AlwaysAvailableField]
        public string MobilePhoneNumber
        {
            get { return oqo; }
            set
            {
                if (string.Equals(oqo, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqo = value;
                NotifyOfPropertyChange(nameof(MobilePhoneNumber));
            }
        }

        /// <summary>
        /// Email address
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Email))]
        [AlwaysAvailableField]
        public string Email
        {
            get { return oqp; }
            set
            {
                if (string.Equals(oqp, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqp = value;
                NotifyOfPropertyChange(nameof(Email));
            }
        }

        /// <summary>
        /// Website
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Website))]
        [AlwaysAvailableField]
        public string Website
        {
            get { return oqq; }
            set
            {
                if (string.Equals(oqq, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqq = value;
                NotifyOfPropertyChange(nameof(Website));
            }
        }

        /// <summary>
        /// Representative name
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_RepresentativeName))]
        [AlwaysAvailableField]
        public string RepresentativeName
        {
            get { return oqr; }
            set
            {
                if (string.Equals(oqr, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqr = value;
                NotifyOfPropertyChange(nameof(RepresentativeName));
            }
        }

        /// <summary>
        /// Representative email
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_RepresentativeEmail))]
        [AlwaysAvailableField]
        public string RepresentativeEmail
        {
            get { return oqs; }
            set
            {
                if (string.Equals(oqs, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqs = value;
                NotifyOfPropertyChange(nameof(RepresentativeEmail));
            }
        }

        /// <summary>
        /// Representative phone number
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_RepresentativePhoneNumber))]
        [AlwaysAvailableField]
        public string RepresentativePhoneNumber
        {
            get { return oqt; }
            set
            {
                if (string.Equals(oqt, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqt = value;
                NotifyOfPropertyChange(nameof(RepresentativePhoneNumber));
            }
        }

        /// <summary>
        /// Name of status
        /// </summary>
        [DatabaseField, AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Status))]
        public string StatusName
        {
            get { return oqu; }
            set
            {
                if (string.Equals(oqu, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                oqu = value;
                // Status is derived from StatusName, so bindings to Status must be told when the
                // name changes.
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusName));
            }
        }

        /// <summary>
        /// Status of this item
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Status))]
        public UserStatus Status
        {
            // Status is not stored; it is looked up from StatusName on every read, so StatusName
            // is the single source of truth and both must never be given separate backing fields.
            get { return UserStatus.GetByName(StatusName); }
            set
            {
                // Comparison goes through the Status getter, so it reflects whatever GetByName
                // returns for the current StatusName.
                if (Equals(Status, value))
                    return;

                // Setting a null status stores a null StatusName; the StatusName setter already
                // raises Status, so Status is notified twice on a real change.
                StatusName = value?.Name;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        [DatabaseField]
        public Guid? OpteinicsTestUserId
        {
            get { return oqv; }
            set
            {
                if (Nullable.Equals(oqv, value))
                    return;

                oqv = value;
                NotifyOfPropertyChange(nameof(OpteinicsTestUserId));
            }
        }

        [DatabaseField]
        public Guid? OpteinicsProdUserId
        {
            get { return oqw; }
            set
            {
                if (Nullable.Equals(oqw, value))
                    return;

                oqw = value;
                NotifyOfPropertyChange(nameof(OpteinicsProdUserId));
            }
        }

        public Guid? GetCalveTixUserId(string calveTixEnvironment)
        {
            // An empty or null environment yields no id rather than an error; any other name than
            // "Test" or "Production" throws, and the match is case-sensitive, so "test" throws
            // too.
            return calveTixEnvironment.IsNullOrEmpty()
                ? default(Guid?)
                : calveTixEnvironment switch
                {
                    "Test" => OpteinicsTestUserId,
                    "Production" => OpteinicsProdUserId,
                    _ => throw new ArgumentOutOfRangeException(nameof(calveTixEnvironment))
                };
        }

        public void SetCalveTixUserId(string calveTixEnvironment, Guid? calveTixUserId)
        {
            // Unlike the getter, a null or empty environment is not tolerated here: it falls to
            // the default branch and throws ArgumentOutOfRangeException, so callers must check
            // before setting.
            switch (calveTixEnvironment)
            {
                case "Test":
                    OpteinicsTestUserId = calveTixUserId;
                    break;
                case "Production":
                    OpteinicsProdUserId = calveTixUserId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(calveTixEnvironment));
            }
        }

        [JsonIgnore]
        public override DateTime CreatedOnLocalTime => base.CreatedOnLocalTime;

        /// <summary>
        /// Falls back to the raw CreatedBy value when no user with that login is found in the list
        /// objects.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [JsonIgnore]
        public override DateTime ModifiedOnLocalTime => base.ModifiedOnLocalTime;

        /// <summary>
        /// Falls back to the raw ModifiedBy value when no user with that login is found in the list
        /// objects.
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
