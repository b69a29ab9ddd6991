/*
 * Holds an ignore flag that defaults to false and stays settable.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class IgnoreDataPermissionAttribute(bool ignoreDataPermission = false) : Attribute
{
    public bool IgnoreDataPermission { get; set; } = ignoreDataPermission;
}
