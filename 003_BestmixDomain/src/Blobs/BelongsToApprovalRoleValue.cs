/*
 * Records membership of one approval role as a blob value that holds only its id. The id, stored
 * as AppRoleId, is the sole domain key field, so entries for the same role share one DomainKey.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class BelongsToApprovalRoleValue : BlobValue
    {
        #region ApprovalRoleId
        private int _approvalRoleId;

        [JsonProperty("AppRoleId")]
        [DatabaseField, DomainKeyField(1), RequiredField, ProtectedField]
        public int ApprovalRoleId
        {
            get
            {
                return _approvalRoleId;
            }
            set
            {
                if (_approvalRoleId == value)
                    return;
                _approvalRoleId = value;
                // Both the resolved ApprovalRole and DomainKey derive from the id, so they are
                // notified with it.
                NotifyOfPropertyChange(nameof(ApprovalRole));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ApprovalRoleId));
            }
        }
        #endregion

        [JsonIgnore]
        public ListApprovalRole ApprovalRole => GetListObject<ListApprovalRole>(ApprovalRoleId);

        #region BlobValue <- NorrorelObject

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ApprovalRoleId);

        #endregion
    }
}
