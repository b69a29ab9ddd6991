/*
 * Carries a contract for an ingredient, referenced by IngredientCode, through import/export. It
 * holds a validity window, a quantity with its unit, a price with currency and price weight unit,
 * and a memo. It also holds lists of analysis values, constraints and prices. Unlike most domain
 * objects here it has no audit stamps, and only ContractCode is required on read.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportContract : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public string ContractCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public string ContractTypeName { get; set; }
    public string IngredientCode { get; set; }
    public string StatusCode { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTill { get; set; }
    public double? Quantity { get; set; }
    public string QuantityUnitCode { get; set; }
    public string FolderCode { get; set; }
    /// <summary>
    /// Price, CurrencyCode and PriceWeightUnitCode belong together, yet each may be left unset on
    /// its own.
    /// </summary>
    public double? Price { get; set; }
    public string CurrencyCode { get; set; }
    public string PriceWeightUnitCode { get; set; }
    public string Memo { get; set; }
    public List<ImportExportAnalysisValue> Analysis { get; set; }
    public List<ImportExportContractConstraint> Constraints { get; set; }
    public List<ImportExportContractPrice> Prices { get; set; }
}
