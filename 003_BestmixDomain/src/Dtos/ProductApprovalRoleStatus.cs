/*
 * Holds one approval role's status for one product: the product id, the approval role id, the
 * status name and the last-modified stamp are database fields, and the related product, role,
 * status and user are looked up from them on read. Each setter raises notifications only when the
 * value differs. It also notifies every derived property that reads the value, so bound display
 * columns refresh. When IsApprovalRoleSecurityBlocked is set, the Display properties show the
 * translated security-blocked text as the code and blank every other column.
 * IsModifiedBySecurityBlocked masks only the modifier.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.Enums;

namespace Bestmix.Domain.Dtos
{
    public class ProductApprovalRoleStatus : OverwritableObjectWithListObjects
    {
        private int _productId;
        private int _approvalRoleId;
        private string _approvalStatus;
        /// <summary>
        /// Starts true, so a new status counts as selected until something clears it; it is not a
        /// database field and is left out of JSON.
        /// </summary>
        private bool _selected = true;
        private DateTime? _modified;
        private string _modifiedBy;
        private bool _isModifiedBySecurityBlocked;
        private bool _isApprovalRoleSecurityBlocked;


        [DatabaseField]
        [ForeignKeyId(nameof(Product), NorrorelForeignKeyDeleteAction.Blocking)]
        public int ProductId
        {
            get
            {
                return _productId;
            }
            set
            {
                // Skipping equal values keeps reassignment of the same id from raising
                // notifications.
                if (_productId != value)
                {
                    _productId = value;
                    // Product is computed from ProductId, so its listeners must be told as well or
                    // they keep showing the old product.
                    NotifyOfPropertyChange(nameof(Product));
                    NotifyOfPropertyChange(nameof(ProductId));

                }
            }
        }

        [JsonIgnore]
        public ListProduct Product => GetListObject<ListProduct>(ProductId);

        [DatabaseField]
        [ForeignKeyId(nameof(ApprovalRole), NorrorelForeignKeyDeleteAction.Blocking)]
        public int ApprovalRoleId
        {
            get => _approvalRoleId;
            set
            {
                if (_approvalRoleId != value)
                {
                    _approvalRoleId = value;
                    // All four display columns read ApprovalRole, so a new role id must refresh
                    // them too.
                    NotifyOfPropertyChange(nameof(ApprovalRole));
                    NotifyOfPropertyChange(nameof(DisplayCode));
                    NotifyOfPropertyChange(nameof(DisplayDescription));
                    NotifyOfPropertyChange(nameof(DisplayExtendedDescription));
                    NotifyOfPropertyChange(nameof(ApprovalRoleId));
                }
            }
        }

        [JsonIgnore]
        public ListApprovalRole ApprovalRole => GetListObject<ListApprovalRole>(ApprovalRoleId);

        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField(nameof(ApprovalStatus))]
        public string ApprovalStatusName
        {
            get => _approvalStatus;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a change and
                // notifies.
                if (!string.Equals(_approvalStatus, value, System.StringComparison.Ordinal))
                {
                    _approvalStatus = value;
                    NotifyOfPropertyChange(nameof(ApprovalStatus));
                    NotifyOfPropertyChange(nameof(DisplayApprovalStatus));
                    NotifyOfPropertyChange(nameof(ApprovalStatusName));
                }
            }
        }

        [JsonIgnore]
        public BestmixApprovalStatus ApprovalStatus => BestmixApprovalStatus.GetByName(ApprovalStatusName);

        [JsonIgnore]
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    NotifyOfPropertyChange(nameof(Selected));
                }
            }
        }

        [DatabaseField]
        public DateTime? ModifiedOn
        {
            get => _modified;
            set
            {
                if (_modified != value)
                {
                    _modified = value;
                    // Both the local-time value and the displayed value come from this field, so
                    // they are notified along with it.
                    NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
                    NotifyOfPropertyChange(nameof(DisplayModifiedOn));
                    NotifyOfPropertyChange(nameof(ModifiedOn));
                }
            }
        }

        [JsonIgnore]
        public DateTime? ModifiedOnLocalTime => ModifiedOn?.ToLocalTime();

        [DatabaseField]
        public string ModifiedBy
        {
            get => _modifiedBy;
            set
            {
                if (!string.Equals(_modifiedBy, value, System.StringComparison.Ordinal))
                {
                    _modifiedBy = value;
                    NotifyOfPropertyChange(nameof(ModifiedByUserName));
                    NotifyOfPropertyChange(nameof(DisplayModifiedBy));
                    NotifyOfPropertyChange(nameof(ModifiedBy));
                }
            }
        }

        [JsonIgnore]
        public string ModifiedByUserName
        {
            get
            {
                // A null modifier is returned directly, so no domain key is built from null.
                if (ModifiedBy is null)
                {
                    return ModifiedBy;
                }

                // Looks up the user by a domain key made from ModifiedBy and shows that user's
                // name; when no user is found or the name is null, the raw ModifiedBy value is
                // shown.
                return GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
            }
        }

        /// <summary>
        /// Only DisplayModifiedBy reads this flag, so that is the only derived value notified.
        /// </summary>
        public bool IsModifiedBySecurityBlocked
        {
            get => _isModifiedBySecurityBlocked;
            set
            {
                if (_isModifiedBySecurityBlocked != value)
                {
                    _isModifiedBySecurityBlocked = value;
                    NotifyOfPropertyChange(nameof(DisplayModifiedBy));
                    NotifyOfPropertyChange(nameof(IsModifiedBySecurityBlocked));
                }
            }
        }

        /// <summary>
        /// Every Display property checks this flag first, so all six are notified when it flips.
        /// </summary>
        public bool IsApprovalRoleSecurityBlocked
        {
            get => _isApprovalRoleSecurityBlocked;
            set
            {
                if (_isApprovalRoleSecurityBlocked != value)
                {
                    _isApprovalRoleSecurityBlocked = value;
                    NotifyOfPropertyChange(nameof(DisplayCode));
                    NotifyOfPropertyChange(nameof(DisplayDescription));
                    NotifyOfPropertyChange(nameof(DisplayExtendedDescription));
                    NotifyOfPropertyChange(nameof(DisplayApprovalStatus));
                    NotifyOfPropertyChange(nameof(DisplayModifiedBy));
                    NotifyOfPropertyChange(nameof(DisplayModifiedOn));
                    NotifyOfPropertyChange(nameof(IsApprovalRoleSecurityBlocked));
                }
            }
        }

        /// <summary>
        /// When not blocked, the code is read straight from the resolved ApprovalRole.
        /// </summary>
        public string DisplayCode => IsApprovalRoleSecurityBlocked ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : ApprovalRole.Code;
        public string DisplayDescription => IsApprovalRoleSecurityBlocked ? null : ApprovalRole.DescriptionOrNoDescription;
        public string DisplayExtendedDescription => IsApprovalRoleSecurityBlocked ? null : ApprovalRole.ExtendedDescription?.Text;
        public string DisplayApprovalStatus => IsApprovalRoleSecurityBlocked ? null : ApprovalStatus.TranslateToken.TokenTranslatedValue;

        /// <summary>
        /// Role blocked gives null. Otherwise a blank modifier, or a modifier that is not blocked,
        /// shows ModifiedByUserName. Only a non-blank, blocked modifier shows the security-blocked
        /// text. For example, with the role not blocked, ModifiedBy set and
        /// IsModifiedBySecurityBlocked true, the result is the translated blocked text.
        /// </summary>
        public string DisplayModifiedBy =>
            IsApprovalRoleSecurityBlocked
                ? null
                : string.IsNullOrWhiteSpace(ModifiedBy) || !IsModifiedBySecurityBlocked
                    ? ModifiedByUserName
                    : NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;

        public DateTime? DisplayModifiedOn => IsApprovalRoleSecurityBlocked ? null : ModifiedOnLocalTime;

        /// <summary>
        /// True when the product's communication status name equals the name of either Sent or
        /// PartiallySent.
        /// </summary>
        public bool IsProductSent()
        {
            return Product.CommunicationStatusName.IsEither(
            BestmixProductCommunicationStatus.Sent.Name,
            BestmixProductCommunicationStatus.PartiallySent.Name);
        }
    }
}
