/*
 * Holds an equation for import/export. It records its code, folder, translated descriptions and
 * audit stamps, and the unit system, data language and domain subtype it belongs to. It also
 * carries an optional currency and price weight unit, a model name and the script text.
 * EquationCode, UnitSystemCode, DataLanguageCode and DomainSubTypeName must all be present and
 * non-null on read.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportEquation : IImportExport, IHasImportExportAuditFields
{
    [JsonProperty(Required = Required.Always)]
    public string EquationCode { get; set; }
    public string FolderCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    [JsonProperty(Required = Required.Always)]
    public string UnitSystemCode { get; set; }
    [JsonProperty(Required = Required.Always)]
    public string DataLanguageCode { get; set; }
    public string CurrencyCode { get; set; }
    public string PriceWeightUnitCode { get; set; }
    [JsonProperty(Required = Required.Always)]
    public string DomainSubTypeName { get; set; }
    public string ModelName { get; set; }
    /// <summary>
    /// Script kept as plain text; nothing in this type parses or checks it.
    /// </summary>
    public string EquationScriptText { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// A non-nullable bool, so it reads as false when missing from the JSON.
    /// </summary>
    public bool HasPassword { get; set; }
}
