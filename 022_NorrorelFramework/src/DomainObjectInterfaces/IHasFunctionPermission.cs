/*
 * Describes a function permission: its category, domain type and mode. It also names, by string,
 * the function permission that is its parent and the one it requires.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasFunctionPermission
  {
    FunctionPermissionCategory PermissionCategory { get; set; }
    NorrorelDomainType DomainType { get; set; }
    ApiFunctionPermissionMode Mode { get; set; }
    string ParentFunctionPermissionName { get; set; }
    string RequiresFunctionPermissionName { get; set; }
  }
}
