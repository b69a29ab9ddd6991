/*
 * Records a data type name; usable on any target, since no AttributeUsage restricts it.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class DataTypeAttribute(string dataTypeName) : Attribute
{
    public string DataTypeName { get; } = dataTypeName;
}
