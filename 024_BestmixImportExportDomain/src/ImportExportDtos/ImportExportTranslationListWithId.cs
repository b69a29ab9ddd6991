/*
 * Translations for one entity id: its own locale list and, per field-list key, separate locale
 * lists for translations and descriptions.
 */
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class ImportExportTranslationListWithId
{
    public int Id { get; set; }
    public List<ImportExportLocale>? Translations { get; set; }
    public Dictionary<string, ImportExportFieldListItemTranslation>? FieldListTranslations { get; set; }
}

public class ImportExportFieldListItemTranslation
{
    public List<ImportExportLocale>? Translations { get; set; }
    public List<ImportExportLocale>? Descriptions { get; set; }
}
