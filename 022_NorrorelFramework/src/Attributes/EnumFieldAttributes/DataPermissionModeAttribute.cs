/*
 * Field attribute giving the possible and default security data permission modes and whether
 * system entities are excluded for per-id permission. Every argument is optional: omitted modes
 * become SecurityProperty, the exclusion flag becomes false, and all three values are read-only
 * once constructed.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class DataPermissionModeAttribute : Attribute
{
    public SecurityDataPermissionMode PossibleDataPermissionModes { get; }
    public SecurityDataPermissionMode DefaultDataPermissionMode { get; }
    public bool ExcludeSystemEntitiesForPermissionPerId { get; }

    public DataPermissionModeAttribute(
        SecurityDataPermissionMode possibleModes = SecurityDataPermissionMode.SecurityProperty,
        SecurityDataPermissionMode defaultMode = SecurityDataPermissionMode.SecurityProperty,
        bool excludeSystemEntities = false)
    {
        PossibleDataPermissionModes = possibleModes;
        DefaultDataPermissionMode = defaultMode;
        ExcludeSystemEntitiesForPermissionPerId = excludeSystemEntities;
    }
}
