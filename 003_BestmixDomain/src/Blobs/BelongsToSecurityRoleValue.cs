/*
 * Records membership of one security role as a blob value that holds only its id. The id, stored
 * as SecRoleId, is the sole domain key field, so entries for the same role share one DomainKey.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class BelongsToSecurityRoleValue : BlobValue
    {
        #region SecurityRoleId
        private int _securityRoleId;

        [JsonProperty("SecRoleId")]
        [DatabaseField, DomainKeyField(1), RequiredField, ProtectedField]
        public int SecurityRoleId
        {
            get
            {
                return _securityRoleId;
            }
            set
            {
                if (_securityRoleId == value)
                    return;
                _securityRoleId = value;
                // Both the resolved SecurityRole and DomainKey derive from the id, so they are
                // notified with it.
                NotifyOfPropertyChange(nameof(SecurityRole));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityRoleId));
            }
        }
        #endregion
        [JsonIgnore]
        public ListSecurityRole SecurityRole => GetListObject<ListSecurityRole>(SecurityRoleId);

        #region BlobValue <- NorrorelObject

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(SecurityRoleId);

        #endregion
    }
}
