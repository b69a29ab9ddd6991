/*
 * Stores a user setting category name and can be placed on any target.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class UserSettingCategoryAttribute(string categoryName) : Attribute
{
    public string CategoryName { get; } = categoryName;
}
