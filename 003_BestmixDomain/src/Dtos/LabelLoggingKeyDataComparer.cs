/*
 * Equality comparer for label logging keys that matches on code, version, site, customer and label
 * definition id, with a hash built from the key's lowercase text and its non-null fields.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class LabelLoggingKeyDataComparer : EqualityComparer<LabelLoggingKeyData>
    {
        public override bool Equals(LabelLoggingKeyData x, LabelLoggingKeyData y)
        {
            // The same reference, including both null, is equal; a single null is not.
            if (x == y) return true;
            if (x == null || y == null) return false;

            return x.Code == y.Code && x.Version == y.Version && x.SiteId == y.SiteId && x.CustomerId == y.CustomerId && x.LabelDefinitionId == y.LabelDefinitionId;
        }

        public override int GetHashCode(LabelLoggingKeyData obj)
        {
            var hashCode = obj.ToString().ToLower().GetHashCode();
            // Each present field's hash is XORed in, and absent nullable fields are skipped.
            if (obj.Code != null) hashCode ^= obj.Code.GetHashCode();
            if (obj.Version.HasValue) hashCode ^= obj.Version.GetHashCode();
            if (obj.SiteId.HasValue) hashCode ^= obj.SiteId.GetHashCode();
            if (obj.CustomerId.HasValue) hashCode ^= obj.CustomerId.GetHashCode();
            if (obj.LabelDefinitionId.HasValue) hashCode ^= obj.LabelDefinitionId.GetHashCode();
            return hashCode;
        }
    }
}
