using System;

namespace Norrorel.Framework.Enums
{
  [Flags]
  public enum SecurityDataPermissionMode
  {
    /// <summary>
    /// AllModes is 3, the OR of SecurityProperty (1) and EntityId (2).
    /// </summary>
    None = 0,
    /// <summary>
    /// By default, Framework checks the security settings object for the securityproperties defined on entities to block unpermitted access details.
    /// </summary>
    SecurityProperty = 1,

    /// <summary>
    /// When set, the default securityproperty behavior is overwritten by a specific entity id permission check
    /// </summary>
    EntityId = 2,

    /// <summary>
    /// Use both modes to check for securitieproperty and entity id
    /// </summary>
    AllModes = 3,

    // Bits the callers use that no member above means; AllModes leaves them out.
    NoDataPermission = 4, ReadWriteDelete = 8
  };
}
