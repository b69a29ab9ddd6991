/*
 * Links a customer to a source user and a target user, read through the Customer, SourceUser and
 * TargetUser lookups. The three required, protected ids together form the domain key, so each
 * setter also raises a DomainKey notification. The security key is a fixed constant rather than
 * one derived from any field.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class SharedCustomer : DomainObject
    {
        /// <summary>
        /// Key composition: CUSTOMERID, SOURCEUSERID, TARGETUSERID
        /// </summary>
        /// <returns>Key</returns>
        [JsonIgnore] 
        public override string DomainKey => CreateDomainKey(CustomerId, SourceUserId, TargetUserId);

        /// <summary>
        /// No field feeds this key, so changing ids never alters it.
        /// </summary>
        [JsonIgnore] 
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField()]
        [DatabaseField()]
        [AlwaysAvailableField]
        [FieldToken("Field_Customer")]
        public int CustomerId { get => customerId;
            set
            {
                // Plain int comparison: the field stays 0 until assigned, and assigning 0 first
                // raises nothing.
                if (customerId == value)
                {
                    return;
                }

                customerId = value;

                // The domain key is composed from this id, so bound key displays must refresh with
                // it.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("CustomerId");
            }
        }
        private int customerId;

        [JsonIgnore]
        [FieldToken("Field_Customer")]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField()]
        [DatabaseField()]
        [AlwaysAvailableField]
        [FieldToken("Field_SourceUser")]
        public int SourceUserId { get => sourceUserId;
            set
            {
                if (sourceUserId == value)
                {
                    return;
                }

                sourceUserId = value;

                // SourceUserId is the second key part, so DomainKey changes with it.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SourceUser");
                NotifyOfPropertyChange("SourceUserId");
            }
        }
        private int sourceUserId;

        [JsonIgnore]
        [FieldToken("Field_SourceUser")]
        public ListUser SourceUser => GetListObject<ListUser>(SourceUserId, true);

        [ProtectedField]
        [DomainKeyField(3)]
        [RequiredField()]
        [DatabaseField()]
        [AlwaysAvailableField]
        [FieldToken("Field_TargetUser")]
        public int TargetUserId { get => targetUserId;
            set
            {
                if (targetUserId == value)
                {
                    return;
                }

                targetUserId = value;

                // TargetUserId is the third key part, so DomainKey changes with it.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("TargetUser");
                NotifyOfPropertyChange("TargetUserId");
            }
        }
        private int targetUserId;

        [JsonIgnore]
        [FieldToken("Field_TargetUser")]
        public ListUser TargetUser => GetListObject<ListUser>(TargetUserId, true);
    }
}
