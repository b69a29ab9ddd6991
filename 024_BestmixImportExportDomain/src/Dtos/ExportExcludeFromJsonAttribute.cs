namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// Leaves a property out of the exported JSON (see ExportResolver).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ExportExcludeFromJsonAttribute : Attribute
{
}
