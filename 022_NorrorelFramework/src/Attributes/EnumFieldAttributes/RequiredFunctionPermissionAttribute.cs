/*
 * Field attribute with an optional function permission name; the parameterless constructor leaves
 * it null, so readers must allow for a missing value.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class RequiredFunctionPermissionAttribute : Attribute
{
    public string? RequiredPermission { get; set; }

    public RequiredFunctionPermissionAttribute(string requiredPermission)
    {
        RequiredPermission = requiredPermission;
    }

    public RequiredFunctionPermissionAttribute()
    {
        RequiredPermission = null;
    }
}
