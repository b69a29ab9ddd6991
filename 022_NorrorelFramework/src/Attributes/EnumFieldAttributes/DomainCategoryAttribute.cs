/*
 * Field attribute holding a domain category name as a read-only string set by the constructor.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class DomainCategoryAttribute : Attribute
{
    public string DomainCategoryName { get; }

    public DomainCategoryAttribute(string domainCategoryName)
    {
        DomainCategoryName = domainCategoryName;
    }
}
