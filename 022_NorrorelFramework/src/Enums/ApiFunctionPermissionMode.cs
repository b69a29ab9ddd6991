namespace Norrorel.Framework.Enums;

/// <summary>
/// Granted in a role explicitly, or implied by an entity permission.
/// </summary>
public enum ApiFunctionPermissionMode
{
  ExplicitGrantedInSecurityRole,
  /// <summary>
  /// During Design: Requires an available Version for the DomainType of a FP
  /// </summary>
  ImplicitGrantedByEntityPermission,
  FunctionalityDescribesQuery,
  // Other names the callers use for the members above.
  Classic = ExplicitGrantedInSecurityRole, Generic = ExplicitGrantedInSecurityRole,
  None = ExplicitGrantedInSecurityRole
}
