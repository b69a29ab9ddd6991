/*
 * Holds the persisted settings for a temporary store: the name of a domain type plus the id and
 * domain key of a parent record, serialized under short JSON names. Each setter returns early when
 * the value is unchanged and otherwise raises change notifications. DomainObjectType and
 * BestmixDomainType are not stored; they are looked up from DomainTypeName on every read, so the
 * name setter also notifies both of them.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{
    public class TempStoreSettings : BlobObject
    {
        [DatabaseField]
        [JsonPropertyAttribute("DTN")]
        public string DomainTypeName
        {
            get
            {
                return _DomainTypeName;
            }
            set
            {
                // Ordinal comparison, so names that differ only in letter case count as a change
                // and raise notifications.
                if (String.Equals(_DomainTypeName, value, StringComparison.Ordinal))
                    return;

                _DomainTypeName = value;
                // Both derived properties are computed from the name, so they are notified before
                // the name itself.
                this.NotifyOfPropertyChange(() => DomainObjectType);
                this.NotifyOfPropertyChange(() => BestmixDomainType);
                this.NotifyOfPropertyChange(() => DomainTypeName);
            }
        }
        string _DomainTypeName;

        [JsonIgnore]
        public System.Type DomainObjectType => NorrorelDomainType.GetByName(DomainTypeName).DomainObjectType;

        [JsonIgnore]
        public NorrorelDomainType BestmixDomainType => NorrorelDomainType.GetByName(DomainTypeName);

        [DatabaseField]
        [JsonPropertyAttribute("PId")]
        public int ParentId
        {
            get { return _ParentId; }
            set 
            {
                // Assigning the same id again is a no-op and raises no notification.
                if (_ParentId == value)
                    return;

                _ParentId = value;
                this.NotifyOfPropertyChange(() => ParentId);
            }
        }
        int _ParentId;

        [DatabaseField]
        [JsonPropertyAttribute("PDK")]
        public string ParentDomainKey
        {
            get
            {
                return _ParentDomainKey;
            }
            set
            {
                if (String.Equals(_ParentDomainKey, value, StringComparison.Ordinal))
                    return;

                _ParentDomainKey = value;
                this.NotifyOfPropertyChange(() => ParentDomainKey);
            }
        }
        string _ParentDomainKey;
    }
}
