/*
 * An empty type with no members, so it carries no data.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportConsolidatedMaterialConstraint
{
}
