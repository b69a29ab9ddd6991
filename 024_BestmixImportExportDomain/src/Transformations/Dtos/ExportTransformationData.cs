/*
 * Inputs for turning an export payload into output: the IImportExport items, the export time and
 * user, the data language, the configuration settings, and the number format to apply.
 */
using System.Globalization;
using Bestmix.Domain.Blobs;
using Bestmix.ImportExport.Domain.DomainInterfaces;

namespace Bestmix.ImportExport.Domain.Transformations.Dtos;

public class ExportTransformationData
{
    public IImportExport? Items { get; set; }
    public DateTime? ExportDateTime { get; set; }
    public string? ExportUsername { get; set; }
    public string? DataLanguageCode { get; set; }
    public ConfigurationSettings? Settings { get; set; }
    public NumberFormatInfo? NumberFormatInfo { get; set; }
}
