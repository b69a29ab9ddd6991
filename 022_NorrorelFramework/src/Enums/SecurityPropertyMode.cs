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
    Explicit = PerInstanceForeignKeyId, ForOneInstance = PerInstanceForeignKeyId,
    ImplicitFixed = ForAllInstances,
    // Modes the callers use that no member above means.
    Normal = 5, Default = 6, NotSet = 7, List = 8,
    // A row that bypasses the per-instance check; the role's default pass raises such rows (see
    // SecurityRole.ProcessDefaultPermissions). No completion step creates one.
    Bypass = 9,
    // Other names the callers use for the members above.
    Field = PerInstanceForeignKeyId, Column = PerInstanceForeignKeyId,
    ForInstanceAssignment = PerInstanceForeignKeyId, Custom = PerInstanceForeignKeyId,
    Global = ForAllInstances, NoInstance = ForAllInstances,
    Inherited = DependsOnForeignObjectPermissions,
    InheritFromForeignInstance = DependsOnForeignObjectPermissions
  }
}
