/*
 * Equates UsedFunction instances by ScriptFunctionName alone, so two functions with the same name
 * but different UsedEntities count as one; hashing expects a non-null name.
 */
#region

using System.Collections.Generic;

#endregion

namespace Bestmix.Domain.Dtos
{
  public class UsedFunctionComparer : EqualityComparer<UsedFunction>
  {
    public override bool Equals(UsedFunction x, UsedFunction y)
    {
      if (ReferenceEquals(x, y)) return true;
      if (x == null || y == null) return false;

      return x.ScriptFunctionName == y.ScriptFunctionName;
    }

    public override int GetHashCode(UsedFunction obj)
    {
      return obj.ScriptFunctionName.GetHashCode();
    }
  }
}
