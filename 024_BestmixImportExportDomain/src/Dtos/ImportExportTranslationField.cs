/*
 * Groups translation lists for one field, named by translation type and field token, keyed by an
 * integer per entity. The dictionary allows only one list per key.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportTranslationField
{
    public string BestmixTranslationTypeName { get; set; }
    public string FieldTokenName{ get; set; }
    public Dictionary<int, ImportExportTranslationListWithId> Entities { get; set; }
}
