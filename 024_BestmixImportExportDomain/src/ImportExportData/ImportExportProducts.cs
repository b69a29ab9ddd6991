/*
 * IImportExport payload of products with an optional DataLanguage string; Products is required and
 * must be non-null when read.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportProducts : IImportExport
{
    public string? DataLanguage { get; set; }

    [JsonProperty(Required = Required.Always)]
    public List<ImportExportProduct>? Products { get; set; }
}
