/*
 * Inputs for transforming an import file: the temp file path, the data language, the settings, and
 * the language codes.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.ImportExport.Domain.Transformations.Dtos;

public class ImportTransformationData()
{
    public string? TempFile { get; set; }
    public string? DataLanguageCode { get; set; }
    public ConfigurationSettings? Settings { get; set; }
    public IEnumerable<string>? LanguageCodes { get; set; }
}
