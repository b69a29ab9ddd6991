/*
 * Field attribute with a double sequence value, so fractional positions such as 1.5 fit between 1
 * and 2.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class DisplaySequenceAttribute : Attribute
{
    public double DisplaySequence { get; }

    public DisplaySequenceAttribute(double displaySequence)
    {
        DisplaySequence = displaySequence;
    }
}
