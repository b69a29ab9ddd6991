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

  /// <summary>
  /// Combinations the callers name as EntityPermission members. They are no enum members, so
  /// they neither rename a value in Enum.ToString nor show up in Enum.GetValues, which the role
  /// editor and SecurityPropertyAttribute walk flag by flag.
  /// </summary>
  public static class EntityPermissionCombinations
  {
    extension(EntityPermission)
    {
      /// <summary>
      /// List and read (the levels below) plus create, without update or delete.
      /// </summary>
      public static EntityPermission DownwardsAndCreate => EntityPermission.ListAndUse | EntityPermission.Read | EntityPermission.Create;
    }
  }
}
