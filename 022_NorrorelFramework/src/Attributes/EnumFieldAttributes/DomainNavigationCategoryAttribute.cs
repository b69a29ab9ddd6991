/*
 * Field attribute holding a domain navigation category name as a read-only string set by the
 * constructor.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class DomainNavigationCategoryAttribute : Attribute
{
    public string DomainNavigationCategoryName { get; }

    public DomainNavigationCategoryAttribute(string domainNavigationCategoryName)
    {
        DomainNavigationCategoryName = domainNavigationCategoryName;
    }
}
