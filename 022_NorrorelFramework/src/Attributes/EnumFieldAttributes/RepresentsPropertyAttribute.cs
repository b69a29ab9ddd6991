/*
 * Holds an object type and a property name, both settable; no AttributeUsage limits where it can
 * be placed.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class RepresentsPropertyAttribute : Attribute
{
    public Type ObjectType { get; set; }
    public string PropertyName { get; set; }

    public RepresentsPropertyAttribute(Type objectType, string propertyName)
    {
        ObjectType = objectType;
        PropertyName = propertyName;
    }
}
