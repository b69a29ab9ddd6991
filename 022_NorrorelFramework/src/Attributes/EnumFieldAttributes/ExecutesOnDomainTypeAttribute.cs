/*
 * Field attribute holding a domain type, which is passed through Ensure.NotNull before it is
 * stored.
 */
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class ExecutesOnDomainTypeAttribute : Attribute
{
    public Type DomainType { get; }

    public ExecutesOnDomainTypeAttribute(Type domainType)
    {
        Ensure.NotNull(domainType, "");
        DomainType = domainType;
    }
}
