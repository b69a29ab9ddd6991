/*
 * Property-only attribute that stores the database JSON field name passed to it.
 */
namespace Norrorel.Framework.Attributes.BlobAttributes;

[AttributeUsage(AttributeTargets.Property)]
public class ConvertedJsonFieldAttribute(string databaseJsonFieldName) : Attribute
{
    public string DatabaseJsonFieldName { get; } = databaseJsonFieldName;
}
