/*
 * Field attribute with a read-only show flag that is true when omitted.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class ShowInNavigationAttribute(bool show = true) : Attribute
{
    public bool Show { get; } = show;
}
