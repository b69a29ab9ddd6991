/*
 * Reuses the formula dimension unchanged under its own ration-specific type name.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRationDimension : ImportExportFormulaDimension
{ }
