namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// Marks a property that is not part of the import/export schema.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ExcludeFromSchemaAttribute : Attribute
{
}
