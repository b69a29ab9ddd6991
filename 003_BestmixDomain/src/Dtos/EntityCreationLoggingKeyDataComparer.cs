/*
 * Compares keys field by field: ordinal string equality on Code and value equality on the nullable
 * ids, where two nulls count as equal.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
	public class EntityCreationLoggingKeyDataComparer : EqualityComparer<EntityCreationLoggingKeyData>
	{
		public override bool Equals(EntityCreationLoggingKeyData x, EntityCreationLoggingKeyData y)
		{
			if(ReferenceEquals(x, y)){ return true; }
			if(x == null || y == null){ return false; }
			return x.Code == y.Code && x.Version == y.Version && x.SiteId == y.SiteId && x.CustomerId == y.CustomerId;
		}

		public override int GetHashCode(EntityCreationLoggingKeyData obj)
		{
			
			// EntityCreationLoggingKeyData does not override ToString, so this seed is the same
			// for every key, and each non-null field then XORs in its own hash. For example,
			// SiteId 5 and CustomerId 5 cancel each other out.
			int hashCode = obj.ToString().ToLower().GetHashCode();
			if (obj.Code !=  null)
			{
				hashCode = hashCode ^ obj.Code.GetHashCode();
			}
			if(obj.Version.HasValue)
			{
				hashCode = hashCode ^ obj.Version.GetHashCode();
			}
			if(obj.SiteId.HasValue)
			{
				hashCode = hashCode ^ obj.SiteId.GetHashCode();
			}
			if(obj.CustomerId.HasValue)
			{
				hashCode = hashCode ^ obj.CustomerId.GetHashCode();
			}
			return hashCode;
		}
	}
}
