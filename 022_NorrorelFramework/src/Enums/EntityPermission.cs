using System;

namespace Norrorel.Framework.Enums
{
  /// <summary>
  /// Bit flags: Full is 31, the sum of the five bits, so it includes ListAndUse.
  /// </summary>
  [Flags]
  public enum EntityPermission
  {
    None = 0,
    [Obsolete("List & use is not applied anymore as separate permission! Only in place for backwards and possibly forwards compatibility!")]
    ListAndUse = 1,
    /// <summary>
    /// Read, Update, Create and Delete use separate bits and can be combined, for example Read or
    /// Update gives 6.
    /// </summary>
    Read = 2,
    Update = 4,
    Create = 8,
    Delete = 16,
    Full = 31,
    // Bits the callers combine that no member above means; Full leaves them out.
    ProductDevelopment = 32, Finance = 64
  }
}
