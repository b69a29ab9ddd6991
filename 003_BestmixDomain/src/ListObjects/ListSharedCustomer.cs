/*
 * Represents one sharing of a customer from a source user to a target user as a list row
 * identified only by the three ids. The domain key and display text are built from those ids. The
 * referenced customer and users are looked up from those ids on every read. Each id setter
 * therefore raises notifications for the key, the display text, the matching reference and the id
 * itself. Creator and modifier names are found by looking up a user by domain key, falling back to
 * the raw stored value.
 */
#region using statements

using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    ///   Shared Customer.
    /// </summary>
    public sealed class ListSharedCustomer : ListObject<SharedCustomer>
    {
        #region Properties

        /// <summary>
        ///   Gets the DomainKey.
        ///   Must be unique for complete table.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            // Combines all three ids, so changing any one of them yields a different key; that is
            // why every id setter below notifies DomainKey.
            get { return CreateDomainKey(CustomerId, SourceUserId, TargetUserId); }
        }

        /// <summary>
        ///   Gets the SecurityKey.
        ///   (Id)
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            // Returns the shared no-key constant instead of a key derived from a folder, so this
            // row carries no folder-based security key.
            get { return Constants.SECURITYKEYNONE; }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            // Shows raw ids, not names: CustomerId 5, SourceUserId 2 and TargetUserId 7 give
            // "Customer 5 - SourceUser 2 - TargetUser 7".
            get { return "Customer " + CustomerId + " - SourceUser " + SourceUserId + " - TargetUser " + TargetUserId; }
        }

        private int _CustomerId;

        ///<summary>
        ///Gets or sets id of shared customer.
        ///</summary>
        public int CustomerId
        {
            get { return _CustomerId; }
            set
            {
                // Returns early when the id is unchanged, so writing the same value again raises
                // no notifications.
                if (_CustomerId.Equals(value)) return;

                _CustomerId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                // Customer is computed from the id rather than stored, so bindings learn of the
                // new reference only through this notification.
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        /// <summary>
        ///   Gets referenced Object.
        /// </summary>
        [JsonIgnore]
        public ListCustomer Customer
        {
            get { return GetListObject<ListCustomer>(CustomerId); }
        }

        private int _SourceUserId;

        ///<summary>
        ///Gets or sets id of source user.
        ///</summary>
        public int SourceUserId
        {
            get { return _SourceUserId; }
            set
            {
                if (_SourceUserId.Equals(value)) return;

                _SourceUserId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => SourceUser);
                NotifyOfPropertyChange(() => SourceUserId);
            }
        }

        /// <summary>
        ///   Gets referenced Object.
        /// </summary>
        [JsonIgnore]
        public ListUser SourceUser
        {
            get { return GetListObject<ListUser>(SourceUserId); }
        }

        private int _TargetUserId;

        ///<summary>
        ///Gets or sets id of target user.
        ///</summary>
        public int TargetUserId
        {
            get { return _TargetUserId; }
            set
            {
                if (_TargetUserId.Equals(value)) return;

                _TargetUserId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => TargetUser);
                NotifyOfPropertyChange(() => TargetUserId);
            }
        }

        /// <summary>
        ///   Gets referenced Object.
        /// </summary>
        [JsonIgnore]
        public ListUser TargetUser
        {
            get { return GetListObject<ListUser>(TargetUserId); }
        }

        /// <summary>
        /// Gets UserName of CreatedBy.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName
        {
            // CreatedBy is treated as a user domain key; if no user matches, the null-conditional
            // yields null and the raw CreatedBy text is shown instead.
            get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy; }
        }

        /// <summary>
        /// Gets UserName of ModifiedBy.
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName
        {
            // Same lookup as the creator name, applied to ModifiedBy.
            get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy; }
        }

        #endregion
    }
}
