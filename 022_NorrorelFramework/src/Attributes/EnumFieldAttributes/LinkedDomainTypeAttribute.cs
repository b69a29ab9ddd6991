/*
 * Field attribute linking the marked field to a primary domain type by name. It also holds a flag
 * for whether that primary type manages permissions, and the token and image names used for those
 * permissions. All four values come from the constructor and remain settable.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class LinkedDomainTypeAttribute : Attribute
{
    public string LinkedToPrimaryDomainTypeName { get; set; }
    public bool PermissionsManagedByPrimaryDomainType { get; set; }
    public string PermissionsTokenName { get; set; }
    public string PermissionsImageName { get; set; }

    public LinkedDomainTypeAttribute(
        string linkedToPrimaryDomainTypeName,
        bool permissionsManagedByPrimaryDomainType,
        string permissionsTokenName,
        string permissionsImageName)
    {
        LinkedToPrimaryDomainTypeName = linkedToPrimaryDomainTypeName;
        PermissionsManagedByPrimaryDomainType = permissionsManagedByPrimaryDomainType;
        PermissionsTokenName = permissionsTokenName;
        PermissionsImageName = permissionsImageName;
    }
}
