/*
 * Links one user, for one site and animal type, to an approval role as a child object whose
 * identity is the triple UserId, SiteId, AnimalTypeId. ApprovalRoleId doubles as the persistence
 * state: zero means new, and MarkAsSaved stores the parent id there. Deletion is a flag serialized
 * as SBD rather than a removal. Security state is not kept here; the security members forward to
 * the referenced user list object, and their setters reject any change.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Newtonsoft.Json;
using System;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Blobs
{
    public class ApprovalRoleUserValue : ChildDomainObject, ICloneable, ISecurityItem, ICanBeBlockedBySecurity
    {

        #region DomainObject <- ChildDomainObject <- BaseProperties
        /// <summary>
        /// The key is recomputed on each read, so each of the three key fields raises a DomainKey
        /// change notification when set.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(UserId, SiteId, AnimalTypeId);

        #endregion

        #region ApprovalRoleId
        int _approvalRoleId;

        public int ApprovalRoleId
        {
            get { return _approvalRoleId; }
            set
            {
                if (_approvalRoleId == value)
                    return;
                _approvalRoleId = value;

                // IsNew is derived from this field, so its listeners are told as well.
                NotifyOfPropertyChange(nameof(IsNew));
                NotifyOfPropertyChange(nameof(ApprovalRoleId));
            }
        }
        #endregion
        #region ShouldBeDeleted

        bool _shouldBeDeleted;

        [JsonProperty("SBD")]
        public bool ShouldBeDeleted
        {
            get { return _shouldBeDeleted; }
            set
            {
                if (_shouldBeDeleted == value)
                    return;
                _shouldBeDeleted = value;

                // IsDeleted simply mirrors this flag, so it is notified alongside it.
                NotifyOfPropertyChange(nameof(IsDeleted));
                NotifyOfPropertyChange(nameof(ShouldBeDeleted));
            }
        }

        [JsonIgnore]
        public override bool IsNew => ApprovalRoleId == default(int);

        [JsonIgnore]
        public override bool IsDeleted => ShouldBeDeleted;

        [JsonIgnore]
        public override bool IsDirty => false;
        public override void MarkAsDeleted()
        {
            ShouldBeDeleted = true;
        }
        /// <summary>
        /// Persisting assigns the parent id, which also clears IsNew, while a deleted entry goes
        /// back to 0. For example, parentId 7 when not deleted gives ApprovalRoleId 7 and IsNew
        /// false; if ShouldBeDeleted is true it gives 0 and IsNew true.
        /// </summary>
        public override void MarkAsSaved(int parentId)
        {
            ApprovalRoleId = IsDeleted ? default(int) : parentId;
        }
        /// <summary>
        /// Resetting the id to 0 is all that makes IsNew true; the key fields and the delete flag
        /// are left as they are.
        /// </summary>
        public override void MarkAsNew()
        {
            ApprovalRoleId = default(int);
        }
        #endregion

        [DomainKeyField(1)]
        [JsonProperty("UserId")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_User))]
        [ProtectedField]
        public int UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                if (_userId == value)
                    return;

                _userId = value;
                // The user drives DomainKey, the User lookup and every forwarded security member,
                // so all of them are notified before UserId itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(User));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(Permission));
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(HasUpdatePermission));
                NotifyOfPropertyChange(nameof(HasDeletePermission));
                NotifyOfPropertyChange(nameof(UserId));
            }
        }
        int _userId;

        /// <summary>
        /// Resolved from UserId on each read, not stored on this object.
        /// </summary>
        [JsonIgnore]
        public ListUser User => GetListObject<ListUser>(UserId);
        [DomainKeyField(2)]
        [JsonProperty("SiteId")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public int SiteId
        {
            get
            { return _siteId; }
            set
            {
                if (_siteId == value)
                    return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }
        int _siteId;

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);
        [DomainKeyField(3)]
        [JsonProperty("AnimalTypeId")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public int AnimalTypeId
        {
            get
            { return _animalTypeId; }
            set
            {
                if (_animalTypeId == value)
                    return;
                _animalTypeId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }
        int _animalTypeId;

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);
        /// <summary>
        /// Copies the id and the three key fields. ShouldBeDeleted is not copied, so the clone
        /// starts with IsDeleted false.
        /// </summary>
        public ApprovalRoleUserValue Clone()
        {
            return new ApprovalRoleUserValue
            {
                UserId = UserId,
                ApprovalRoleId = ApprovalRoleId,
                SiteId = SiteId,
                AnimalTypeId = AnimalTypeId,
            };
        }

        /// <summary>
        /// Explicit ICloneable implementation that returns the typed clone as object.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #region ICanBeBlockedBySecurity

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            // Forwarded from the user list object resolved from UserId.
            get { return User.BlockedBySecurity; }
            set
            {
                // Assigning the current value is a no-op, so code that writes back unchanged
                // values still works. Any other value throws NotSupportedException, since the
                // value comes from the user.
                if (BlockedBySecurity == value)
                    return;

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get { return User.Permission; }
            set
            {
                if (Permission == value)
                    return;

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The three permission flags likewise come from the user and have no setters.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => User.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => User.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => User.HasDeletePermission;

        #endregion
    }
}
