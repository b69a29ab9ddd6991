/*
 * A list-level projection of a working copy that belongs to a domain object of a named type and to
 * a user, optionally linked to a parent working copy. Each setter ignores unchanged values and
 * notifies the computed properties that depend on it. The domain key combines type name, object
 * id, user id and CreatedOn, and it also serves as the display value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.System;
using Newtonsoft.Json;
using System;

namespace Norrorel.Framework.ListObjects
{
    public class ListWorkingCopy : ListObject<WorkingCopy>
    {
        private string domainType;
        private int domainObjectId;
        private int userId;
        private int? parentWorkingCopyId;

        /// <summary>
        /// The type is stored as a name string; the DomainType property resolves it on each read,
        /// so a change here also notifies DomainType.
        /// </summary>
        public string DomainTypeName
        {
            get { return domainType; }
            set
            {
                if (string.Equals(domainType, value, StringComparison.Ordinal))
                {
                    return;
                }
                domainType = value;
                NotifyOfPropertyChange("DomainType");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("DomainTypeName");
            }
        }

        public int DomainObjectId
        {
            get { return domainObjectId; }
            set
            {
                if (domainObjectId == value)
                {
                    return;
                }
                domainObjectId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("DomainObjectId");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            // Resolved by name lookup every time it is read; nothing is cached.
            get { return NorrorelDomainType.GetByName(DomainTypeName); }
        }

        public int UserId
        {
            get { return userId; }
            set
            {
                if (userId == value)
                {
                    return;
                }
                userId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("UserId");
            }
        }

        /// <summary>
        /// Reference to the base WorkingCopy for this entity
        /// </summary>
        public int? ParentWorkingCopyId
        {
            get { return parentWorkingCopyId; }
            set
            {
                // Nullable.Equals treats two nulls as equal, so setting null over null raises
                // nothing.
                if (Nullable.Equals(parentWorkingCopyId, value))
                {
                    return;
                }
                parentWorkingCopyId = value;
                // The parent link is not part of the domain key or display value, so only this
                // property is notified.
                NotifyOfPropertyChange("ParentWorkingCopyId");
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get { return DomainKey; }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            // CreatedOn is included, so two copies of the same object for the same user get
            // different keys when their creation times differ.
            get { return CreateDomainKey(DomainTypeName, DomainObjectId, UserId, CreatedOn); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return Constants.SECURITYKEYNONE; }
        }
    }
}
