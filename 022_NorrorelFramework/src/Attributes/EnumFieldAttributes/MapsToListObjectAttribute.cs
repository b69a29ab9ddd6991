/*
 * Field attribute holding the list object type that the marked member maps to.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class MapsToListObjectAttribute : Attribute
{
    public Type ListObjectType { get; }

    public MapsToListObjectAttribute(Type listObjectType)
    {
        ListObjectType = listObjectType;
    }
}
