/*
 * Field attribute holding the token name for all entities of a domain type; unlike most similar
 * attributes, its property stays settable.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class DomainTypeTranslationAttribute : Attribute
{
    public string AllEntitiesTokenName { get; set; }

    public DomainTypeTranslationAttribute(string allEntitiesTokenName)
    {
        AllEntitiesTokenName = allEntitiesTokenName;
    }
}
