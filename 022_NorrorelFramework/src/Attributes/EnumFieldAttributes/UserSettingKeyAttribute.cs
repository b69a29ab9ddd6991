/*
 * Stores a user setting key name and can be placed on any target.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class UserSettingKeyAttribute(string keyName) : Attribute
{
    public string KeyName { get; } = keyName;
}
