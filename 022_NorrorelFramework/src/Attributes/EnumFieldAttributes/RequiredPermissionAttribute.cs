/*
 * Field attribute stating the entity permission a function depends on and how that permission
 * applies. It can also state which domain types the rule is limited to, or which function
 * permission it additionally requires. Every constructor defaults Mode to
 * ImplicitGrantedByEntityPermission.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class RequiredPermissionAttribute : Attribute
{
    public EntityPermission DependsOnEntityPermission { get; }
    public ApiFunctionPermissionMode Mode { get; }
    public List<string> OnlyForDomainTypeNames { get; }
    public string? RequiresFunctionPermissionName { get; }

    public RequiredPermissionAttribute(
        EntityPermission dependsOnEntityPermission,
        ApiFunctionPermissionMode mode = ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission,
        params string[] onlyForDomainTypeNames)
    {
        DependsOnEntityPermission = dependsOnEntityPermission;
        // Only this constructor fills the domain type list from its arguments; the other two start
        // it empty.
        OnlyForDomainTypeNames = onlyForDomainTypeNames.ToList();
        Mode = mode;
    }

    public RequiredPermissionAttribute(
        EntityPermission dependsOnEntityPermission,
        ApiFunctionPermissionMode mode = ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)
    {
        DependsOnEntityPermission = dependsOnEntityPermission;
        OnlyForDomainTypeNames = new List<string>();
        Mode = mode;
    }
    
    public RequiredPermissionAttribute(
        string requiresFunctionPermissionName,   
        EntityPermission dependsOnEntityPermission,
        ApiFunctionPermissionMode mode = ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)
    {
        DependsOnEntityPermission = dependsOnEntityPermission;
        OnlyForDomainTypeNames = new List<string>();
        Mode = mode;
        // Only this constructor sets the required function permission name, and that string comes
        // first so the call does not collide with the first constructor's trailing names.
        RequiresFunctionPermissionName = requiresFunctionPermissionName;
    }
}
