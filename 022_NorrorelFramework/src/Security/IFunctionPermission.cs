/*
 * Named permission with an allowed flag; the nullable context allows PermissionName to be null.
 */
#nullable enable

namespace Norrorel.Framework.Security;

public interface IFunctionPermission
{
    string? PermissionName { get; set; }
    bool Allowed { get; set; }
}
