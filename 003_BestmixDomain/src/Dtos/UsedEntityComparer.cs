/*
 * Treats two UsedEntity instances as equal when Id matches and DomainTypeName matches ordinally,
 * comparing nothing else; GetHashCode expects a non-null DomainTypeName.
 */
#region

using System.Collections.Generic;

#endregion

namespace Bestmix.Domain.Dtos
{
  public class UsedEntityComparer : EqualityComparer<UsedEntity>
  {
    public override bool Equals(UsedEntity x, UsedEntity y)
    {
      if (ReferenceEquals(x, y)) return true;
      if (x == null || y == null) return false;

      return x.Id == y.Id && x.DomainTypeName == y.DomainTypeName;
    }

    public override int GetHashCode(UsedEntity obj)
    {
      return obj.Id.GetHashCode() ^ obj.DomainTypeName.GetHashCode();
    }
  }
}
