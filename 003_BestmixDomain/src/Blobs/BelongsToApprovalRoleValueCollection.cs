/*
 * Collection of BelongsToApprovalRoleValue entries; all its behavior comes from the framework's
 * BlobValueCollection base.
 */
using Norrorel.Framework.Blobs;
using JetBrains.Annotations;

namespace Bestmix.Domain.Blobs
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class BelongsToApprovalRoleValueCollection : BlobValueCollection<BelongsToApprovalRoleValue>
    {
        public BelongsToApprovalRoleValueCollection()
        {
        }
    }
}
