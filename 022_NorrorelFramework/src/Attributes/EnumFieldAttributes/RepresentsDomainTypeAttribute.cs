/*
 * Field attribute tying the marked member to a domain object type, read-only after construction.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class RepresentsDomainTypeAttribute : Attribute
{
    public Type DomainObjectType { get; }

    public RepresentsDomainTypeAttribute(Type domainObjectType)
    {
        DomainObjectType = domainObjectType;
    }
}
