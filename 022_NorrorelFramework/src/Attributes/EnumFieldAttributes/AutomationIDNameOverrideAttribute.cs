/*
 * Field attribute carrying a replacement automation ID name, read-only once constructed.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class AutomationIDNameOverrideAttribute : Attribute
{
    public string OverridenName { get; }

    public AutomationIDNameOverrideAttribute(string overridenName)
    {
        OverridenName = overridenName;
    }
}
