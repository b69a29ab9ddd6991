/*
 * Field attribute naming a linked domain type with an integer sequence; AllowMultiple lets one
 * field carry several links, each with its own LinkSequence.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class ManagesLinkedDomainTypePermissionsAttribute : Attribute
{
    public string LinkedToDomainTypeName { get; set; }
    public int LinkSequence { get; set; }

    public ManagesLinkedDomainTypePermissionsAttribute(string linkedToDomainTypeName, int linkSequence)
    {
        LinkedToDomainTypeName = linkedToDomainTypeName;
        LinkSequence = linkSequence;
    }
}
