/*
 * Holds one system user as a persisted domain object: login code, name, folder, contact and
 * address data, status, role memberships, and a nullable external user id for a test and for a
 * production environment. Each setter compares the old and new value (strings ignoring case in the
 * current culture), returns early when they match, and otherwise stores the value and calls
 * NotifyOfPropertyChange for the property and for every derived property built from it. Derived
 * values such as the keys, DisplayValue, Folder, Status, FullAddress and the role id lists are
 * computed again on every read and marked JsonIgnore, so JSON serialization carries only the
 * stored values. Role memberships live in two collections created by the constructor and edited in
 * place by the Add and Remove role methods, while the status is kept as a name string and turned
 * into a UserStatus on demand.
 */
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
        private int _folderId;

        /// <summary>
        /// Code or login of the user
        /// </summary>
        private string _code;

        /// <summary>
        /// Original code or login of the user
        /// </summary>
        private string _originalCode;

        /// <summary>
        /// Name or description  of the user
        /// </summary>
        private string _name;

        /// <summary>
        /// Organization of the user
        /// </summary>
        private string _organisation;

        /// <summary>
        /// Whether active is true
        /// </summary>
        private bool _active;

        /// <summary>
        /// When inactive
        /// </summary>
        private DateTime? _inactiveSince;

        /// <summary>
        /// Subscription plan of user
        /// </summary>
        private string _subscriptionPlanCode;

        /// <summary>
        /// List of Approval roles this user belongs to
        /// </summary>
        private BelongsToApprovalRoleValueCollection _belongsToApprovalRoles;

        /// <summary>
        /// List of Security roles this user belongs to
        /// </summary>
        private BelongsToSecurityRoleValueCollection _belongsToSecurityRoles;

        /// <summary>
        /// Address line 1
        /// </summary>
        private string _address1;

        /// <summary>
        /// Address line 2
        /// </summary>
        private string _address2;

        /// <summary>
        /// Address line 3
        /// </summary>
        private string _address3;

        /// <summary>
        /// Address line 4
        /// </summary>
        private string _address4;

        /// <summary>
        /// City
        /// </summary>
        private string _city;

        /// <summary>
        /// State
        /// </summary>
        private string _state;

        /// <summary>
        /// Country
        /// </summary>
        private string _country;

        /// <summary>
        /// Zip code
        /// </summary>
        private string _zipCode;

        /// <summary>
        /// Phone number
        /// </summary>
        private string _phoneNumber;

        /// <summary>
        /// Mobile phone number
        /// </summary>
        private string _mobilePhoneNumber;

        /// <summary>
        /// Email
        /// </summary>
        private string _email;

        /// <summary>
        /// Website
        /// </summary>
        private string _website;

        /// <summary>
        /// Representative name
        /// </summary>
        private string _representativeName;

        /// <summary>
        /// Representative email
        /// </summary>
        private string _representativeEmail;

        /// <summary>
        /// Representative phone number
        /// </summary>
        private string _representativePhoneNumber;


        /// <summary>
        /// Name of status
        /// </summary>
        private string _statusName;

        /// <summary>
        /// Backing field for OpteinicsTestUserId; it is nullable, so a user can exist with no id
        /// for the test environment.
        /// </summary>
        private Guid? _opteinicsTestUserId;

        /// <summary>
        /// Backing field for OpteinicsProdUserId, the production counterpart of the field above;
        /// the two are set independently.
        /// </summary>
        private Guid? _opteinicsProdUserId;

        /// <summary>
        /// Both role collections are created here, so a new user can use the id lists and the Add
        /// and Remove role methods without null checks. They are assigned through the properties,
        /// so their setter notifications run as well.
        /// </summary>
        public User()
        {
            BelongsToSecurityRoles = new BelongsToSecurityRoleValueCollection();
            BelongsToApprovalRoles = new BelongsToApprovalRoleValueCollection();

            // This goes through the Status setter, which stores only UserStatus.Default's Name in
            // StatusName; no field in this class holds the status object itself.
            Status = UserStatus.Default;
        }

        /// <summary>
        /// Recomputed from Code on every read, which is why the Code setter also raises a DomainKey
        /// notification.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Derived from FolderId on every read, so the FolderId setter notifies SecurityKey
        /// whenever the folder changes.
        /// </summary>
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
            get { return _folderId; }
            set
            {
                // An unchanged value returns here, so assigning the current folder again raises no
                // notifications.
                if (_folderId == value)
                    return;

                _folderId = value;
                // SecurityKey and Folder are both computed from FolderId and nothing here caches
                // them, so they are notified before FolderId itself.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        /// <summary>
        /// Looked up by FolderId through GetListObject on each read and not stored, so after
        /// FolderId changes the next read gives the new folder.
        /// </summary>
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
            get { return _code; }
            set
            {
                // The comparison ignores case under the current culture, so changing only the
                // casing, for example from "jdoe" to "JDoe", keeps the old casing and raises no
                // notification. A null and an empty string are not equal here, so switching
                // between them counts as a change. Every string setter below follows the same
                // rule.
                if (string.Equals(_code, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _code = value;
                // DomainKey is built from Code, and DisplayValue falls back to Code when Name is
                // empty, so both are notified along with Code.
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
            // Unlike Code, this property has no DatabaseField or key attribute, and its setter
            // notifies no derived value.
            get { return _originalCode; }
            set
            {
                if (string.Equals(_originalCode, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _originalCode = value;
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
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _name = value;
                // DisplayValue prefers Name over Code, so it must be notified whenever Name
                // changes.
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
            get { return _organisation; }
            set
            {
                if (string.Equals(_organisation, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _organisation = value;
                NotifyOfPropertyChange(nameof(Organisation));
            }
        }

        /// <summary>
        /// Whether active is true
        /// </summary>
        [DatabaseField, AlwaysAvailableField]
        public bool Active
        {
            // Neither this setter nor the InactiveSince setter updates the other, and LogonAllowed
            // reads neither of them.
            get { return _active; }
            set
            {
                if (_active == value)
                    return;

                _active = value;
                NotifyOfPropertyChange(nameof(Active));
            }
        }

        /// <summary>
        /// When inactive
        /// </summary>
        [DatabaseField]
        public DateTime? InactiveSince
        {
            get { return _inactiveSince; }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the DateTime
                // values, so assigning null again, or the same moment again, does nothing.
                if (Nullable.Equals(_inactiveSince, value))
                    return;

                _inactiveSince = value;
                NotifyOfPropertyChange(nameof(InactiveSince));
            }
        }

        /// <summary>
        /// True only for negative ids: an Id of -1 gives true, while 0 and positive ids give false.
        /// </summary>
        [JsonIgnore]
        public bool SystemUser => Id < 0;

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // The fallback order is Name, then Code, then the translated no-name text. With
                // Name "" and Code "jdoe" the result is "jdoe"; with both empty it is the
                // translated token value.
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
            // Marked RequiredField, but unlike the address and contact fields it carries no
            // DatabaseField attribute.
            get { return _subscriptionPlanCode; }
            set
            {
                if (string.Equals(_subscriptionPlanCode, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _subscriptionPlanCode = value;
                NotifyOfPropertyChange(nameof(SubscriptionPlanCode));
            }
        }

        /// <summary>
        /// Only assigning a whole new collection notifies BelongsToApprovalRoleIds. AddApprovalRole
        /// and RemoveApprovalRole change the existing collection in place, and this class raises no
        /// notification for those edits.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.UserBelongsToApprovalRole)]
        public BelongsToApprovalRoleValueCollection BelongsToApprovalRoles
        {
            get { return _belongsToApprovalRoles; }
            set
            {
                if (Equals(_belongsToApprovalRoles, value))
                    return;

                _belongsToApprovalRoles = value;
                NotifyOfPropertyChange(nameof(BelongsToApprovalRoleIds));
                NotifyOfPropertyChange(nameof(BelongsToApprovalRoles));
            }
        }

        /// <summary>
        /// List of Approval roles this user belongs to
        /// </summary>
        [JsonIgnore]
        public List<int> BelongsToApprovalRoleIds => BelongsToApprovalRoles.Select(x => x.ApprovalRoleId).ToList();

        /// <summary>
        /// BelongsToApprovalRoleIds above builds a fresh list on each read, so editing that list
        /// changes nothing. This method appends one entry with only the role id set and does not
        /// check for an existing entry, so adding role 7 twice gives ids [7, 7].
        /// </summary>
        public void AddApprovalRole(int roleId)
        {
            BelongsToApprovalRoles.Add(new BelongsToApprovalRoleValue { ApprovalRoleId = roleId });
        }

        /// <summary>
        /// The matches are copied with ToList before the loop, because removing entries while still
        /// enumerating the Where over the same collection would change it under the enumerator. An
        /// id with no entries removes nothing and does not throw.
        /// </summary>
        public void RemoveApprovalRole(int roleId)
        {
            // AddApprovalRole does not stop duplicates, so every entry with this role id is
            // removed.
            foreach (var x in BelongsToApprovalRoles.Where(r => r.ApprovalRoleId == roleId).ToList())
            {
                BelongsToApprovalRoles.Remove(x);
            }
        }

        /// <summary>
        /// Same notification rule as the approval roles: only assigning a new collection notifies
        /// BelongsToSecurityRoleIds, while in-place edits raise nothing from this class.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.UserBelongsToSecurityRole)]
        public BelongsToSecurityRoleValueCollection BelongsToSecurityRoles
        {
            get { return _belongsToSecurityRoles; }
            set
            {
                if (Equals(_belongsToSecurityRoles, value))
                    return;

                _belongsToSecurityRoles = value;
                NotifyOfPropertyChange(nameof(BelongsToSecurityRoleIds));
                NotifyOfPropertyChange(nameof(BelongsToSecurityRoles));
            }
        }

        /// <summary>
        /// List of Security roles this user belongs to
        /// </summary>
        [JsonIgnore]
        public List<int> BelongsToSecurityRoleIds => BelongsToSecurityRoles.Select(x => x.SecurityRoleId).ToList();

        /// <summary>
        /// Appends one entry holding only the security role id, with no duplicate check, so the id
        /// list shows one copy per call.
        /// </summary>
        public void AddSecurityRole(int roleId)
        {
            BelongsToSecurityRoles.Add(new BelongsToSecurityRoleValue { SecurityRoleId = roleId });
        }

        /// <summary>
        /// Works on a ToList snapshot of the matches for the same reason as RemoveApprovalRole; an
        /// id that is not present leaves the collection untouched.
        /// </summary>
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
            // Only the Deleted status blocks logon. Active and InactiveSince are not consulted, so
            // an inactive user with any other status name is allowed. The names are compared with
            // the plain string operator, which is ordinal and case-sensitive.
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
            // Address1 to Address4 share the Field_Address token. Each setter notifies only its
            // own property, not FullAddress, which SupplierHelper.FullAddress builds again from
            // this user on every read.
            get { return _address1; }
            set
            {
                if (string.Equals(_address1, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _address1 = value;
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
            get { return _address2; }
            set
            {
                if (string.Equals(_address2, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _address2 = value;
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
            get { return _address3; }
            set
            {
                if (string.Equals(_address3, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _address3 = value;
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
            get { return _address4; }
            set
            {
                if (string.Equals(_address4, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _address4 = value;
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
            // City, State, Country and ZipCode notify only themselves when changed; no derived
            // property here is notified with them.
            get { return _city; }
            set
            {
                if (string.Equals(_city, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _city = value;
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
            get { return _state; }
            set
            {
                if (string.Equals(_state, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _state = value;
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
            get { return _country; }
            set
            {
                if (string.Equals(_country, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _country = value;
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
            get { return _zipCode; }
            set
            {
                if (string.Equals(_zipCode, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _zipCode = value;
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
            // The phone, mobile, email and website setters store the text as given; only the
            // case-insensitive equality check runs before storing.
            get { return _phoneNumber; }
            set
            {
                if (string.Equals(_phoneNumber, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _phoneNumber = value;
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
            get { return _mobilePhoneNumber; }
            set
            {
                if (string.Equals(_mobilePhoneNumber, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _mobilePhoneNumber = value;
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
            get { return _email; }
            set
            {
                if (string.Equals(_email, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _email = value;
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
            get { return _website; }
            set
            {
                if (string.Equals(_website, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _website = value;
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
            // The three representative fields are independent of Name and of each other, and none
            // of them feeds DisplayValue or the keys.
            get { return _representativeName; }
            set
            {
                if (string.Equals(_representativeName, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _representativeName = value;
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
            get { return _representativeEmail; }
            set
            {
                if (string.Equals(_representativeEmail, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _representativeEmail = value;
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
            get { return _representativePhoneNumber; }
            set
            {
                if (string.Equals(_representativePhoneNumber, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _representativePhoneNumber = value;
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
            get { return _statusName; }
            set
            {
                if (string.Equals(_statusName, value, StringComparison.CurrentCultureIgnoreCase))
                    return;

                _statusName = value;
                // Status is computed from StatusName, so it is notified before StatusName itself.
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
            // Each read looks the status up again by name through UserStatus.GetByName; what comes
            // back for a null or unknown name is decided there.
            get { return UserStatus.GetByName(StatusName); }
            set
            {
                // Compared with the status currently derived from StatusName, so assigning the
                // status already in effect returns without a change.
                if (Equals(Status, value))
                    return;

                // Only the name is stored, and assigning null clears StatusName. The StatusName
                // setter already notifies Status, and the next line notifies it once more.
                StatusName = value?.Name;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        /// <summary>
        /// Stored id for the test environment; GetCalveTixUserId and SetCalveTixUserId reach it
        /// through the environment string "Test".
        /// </summary>
        [DatabaseField]
        public Guid? OpteinicsTestUserId
        {
            get { return _opteinicsTestUserId; }
            set
            {
                if (Nullable.Equals(_opteinicsTestUserId, value))
                    return;

                _opteinicsTestUserId = value;
                NotifyOfPropertyChange(nameof(OpteinicsTestUserId));
            }
        }

        /// <summary>
        /// Stored id for the production environment, reached through the environment string
        /// "Production".
        /// </summary>
        [DatabaseField]
        public Guid? OpteinicsProdUserId
        {
            get { return _opteinicsProdUserId; }
            set
            {
                if (Nullable.Equals(_opteinicsProdUserId, value))
                    return;

                _opteinicsProdUserId = value;
                NotifyOfPropertyChange(nameof(OpteinicsProdUserId));
            }
        }

        public Guid? GetCalveTixUserId(string calveTixEnvironment)
        {
            // A null or empty environment returns null without reading either id. Otherwise the
            // switch matches exact, case-sensitive strings: "Test" returns the test id,
            // "Production" the production id, and any other value such as "test" or "Prod" throws
            // ArgumentOutOfRangeException.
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
            // Unlike the getter there is no empty check, so a null or empty environment falls to
            // the default case and throws. Passing a null id for a known environment clears that
            // id through its property setter, which raises the change notification.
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

        /// <summary>
        /// Overridden only to add JsonIgnore; it returns the base value unchanged.
        /// </summary>
        [JsonIgnore]
        public override DateTime CreatedOnLocalTime => base.CreatedOnLocalTime;

        /// <summary>
        /// Builds a domain key from the CreatedBy text and looks up the matching ListUser. If none
        /// is found, or its Name is null, the raw CreatedBy text is returned; for example,
        /// CreatedBy "jdoe" with no matching list user gives "jdoe".
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        /// <summary>
        /// Overridden only to add JsonIgnore, like CreatedOnLocalTime; it returns the base value
        /// unchanged.
        /// </summary>
        [JsonIgnore]
        public override DateTime ModifiedOnLocalTime => base.ModifiedOnLocalTime;

        /// <summary>
        /// Uses the same lookup and fallback as CreatedByUserName, applied to ModifiedBy.
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
