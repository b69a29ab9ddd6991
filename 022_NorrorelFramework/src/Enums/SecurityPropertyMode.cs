using System;

namespace Norrorel.Framework.Enums
{
  /// <summary>
  /// The obsolete value makes a compile error when used.
  /// </summary>
  public enum SecurityPropertyMode
  {
    PerInstanceForeignKeyId, 
    ForAllInstances,
    [Obsolete("DependsOnUserMyselfOtherSystem is deprecated", true)]
    DependsOnUserMyselfOtherSystem,
    DependsOnForeignObjectPermissions,
    PerEnumValue,
    Explicit = PerInstanceForeignKeyId,
    ImplicitFixed = ForAllInstances
  }
}
