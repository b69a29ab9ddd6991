/*
 * Holds the users assigned to approval roles as a blob list and adds a deep copy. Clone builds a
 * new collection from a clone of each entry, and the ICloneable form returns that same typed copy.
 */
using Norrorel.Framework.Blobs;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class ApprovalRoleUserValueCollection : BlobValueCollection<ApprovalRoleUserValue>, ICloneable
    {
        public ApprovalRoleUserValueCollection()
        {
        }

        public ApprovalRoleUserValueCollection(IEnumerable<ApprovalRoleUserValue> content)
        {
            AddRange(content);
        }

        /// <summary>
        /// Deep copy: each entry is cloned, so deletion flags are dropped as in the item Clone.
        /// </summary>
        public ApprovalRoleUserValueCollection Clone()
        {
            var result = new ApprovalRoleUserValueCollection();
            result.AddRange(this.Select(x => x.Clone()));

            return result;
        }

        /// <summary>
        /// Callers that hold only an ICloneable still get the typed deep copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
