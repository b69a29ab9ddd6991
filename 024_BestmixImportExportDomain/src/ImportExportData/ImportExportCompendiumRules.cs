/*
 * Bundles compendium rules as an IImportExport payload with optional libraries, nutrients and
 * parameters; Newtonsoft throws on reading if CompendiumRules is missing or null.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportCompendiumRules : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportCompendiumRule>? CompendiumRules { get; set; }

    public List<ImportExportCompendiumRuleLibrary>? Libraries { get; set; }
    public List<ImportExportNutrient>? Nutrients { get; set; }
    public List<ImportExportParameter>? Parameters { get; set; }
}
