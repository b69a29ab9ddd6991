namespace Bestmix.ImportExport.Domain.DomainInterfaces;

/// <summary>
/// Marks an object that travels through import and export: the import transformations return one,
/// and the export transformations take one as their items.
/// </summary>
public interface IImportExport
{
}
