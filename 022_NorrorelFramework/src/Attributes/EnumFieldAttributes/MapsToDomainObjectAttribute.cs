/*
 * Field attribute mapping to a domain object type and, optionally, to a second type used for the
 * database mapping; omitting the second leaves it null.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class MapsToDomainObjectAttribute : Attribute
{
    public Type DomainObjectType { get; }
    public Type? DomainObjectTypeMappedToDatabase { get; }

    public MapsToDomainObjectAttribute(Type domainObjectType, Type? domainObjectTypeMappedToDatabase = null)
    {
        DomainObjectType = domainObjectType;
        DomainObjectTypeMappedToDatabase = domainObjectTypeMappedToDatabase;
    }
}
