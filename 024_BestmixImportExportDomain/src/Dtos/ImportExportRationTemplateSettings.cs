/*
 * Reuses the formula template settings unchanged under a ration-specific type name.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRationTemplateSettings : ImportExportFormulaTemplateSettings
{ }
