/*
 * Gives a function permission category and, through the second constructor, a domain type name
 * plus optional parent and required function permission names. The single-argument constructor
 * leaves all three names null; the longer one runs it first and then fills them in. With no
 * AttributeUsage, it can mark any target.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class FunctionPermissionAttribute : Attribute
{
    public FunctionPermissionCategory PermissionCategory { get; }
    public string? DomainTypeName { get; }
    public string? ParentFunctionPermissionName { get; }
    public string? RequiresFunctionPermissionName { get; }

    public FunctionPermissionAttribute(FunctionPermissionCategory permissionCategory)
    {
        PermissionCategory = permissionCategory;
    }

    public FunctionPermissionAttribute(FunctionPermissionCategory permissionCategory, string domainTypeName, string? parentFunctionPermission = null, string? requiresFunctionPermissionName = null)
        : this(permissionCategory)
    {
        DomainTypeName = domainTypeName;
        ParentFunctionPermissionName = parentFunctionPermission;
        RequiresFunctionPermissionName = requiresFunctionPermissionName;
    }
}
