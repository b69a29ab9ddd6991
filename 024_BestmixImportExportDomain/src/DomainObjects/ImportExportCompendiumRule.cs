/*
 * Describes a compendium rule for import/export. It holds its code, translated descriptions and
 * audit stamps, and translated species, use level and feed type labels. It also holds an ordered
 * list of library codes and a product filter tree as its conditions. Only CompendiumRuleCode is
 * required on read.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.Dtos.Filter.ProductFilter;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportCompendiumRule : IImportExport, IHasImportExportAuditFields
{
    [JsonProperty(Required = Required.Always)]
    public string CompendiumRuleCode { get; set; }
    public string FolderCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public List<ImportExportTranslation> AnimalSpecies { get; set; }
    public List<ImportExportTranslation> UseLevel { get; set; }
    public List<ImportExportTranslation> FeedType { get; set; }
    /// <summary>
    /// Each library is referenced by code, and its Sequence number carries its place in the order.
    /// </summary>
    public List<ImportExportEntityCodeWithSequence> Libraries { get; set; }
    /// <summary>
    /// Root of a nested product filter; it has no Required attribute, so it may be absent or null.
    /// </summary>
    public ImportExportProductFilter Conditions { get; set; }
}
