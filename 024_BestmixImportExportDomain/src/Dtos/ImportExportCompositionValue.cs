/*
 * Holds one material line of a composition: which material it is, its type, its quantities and
 * where it is dosed. Three computed properties are all kept out of JSON: a lookup key, and whether
 * the line is an ingredient or a product, decided by comparing MaterialTypeName with the names of
 * those two domain types.
 */
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// One material of a composition.
/// </summary>
public class ImportExportCompositionValue : IHasImportExportMaterial
{
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialSiteCode { get; set; }
    public int? MaterialVersion { get; set; }
    public string MaterialDescription { get; set; }
    public string MaterialTypeName { get; set; }
    public string Type { get; set; }
    public int? Sequence { get; set; }
    public double? IngoingWeight { get; set; }
    public double? Percentage { get; set; }
    public double? RoundedBatch { get; set; }
    public string QuantityUnitCode { get; set; }
    public string ArticleCode { get; set; }
    public string DosingPlaceCode { get; set; }
    public int? Bin { get; set; }
    public string Scale { get; set; }

    /// <summary>
    /// Joins code, customer, site and version with '|', and a missing version counts as 1. For
    /// example, code A with no customer, site or version gives "A|||1", the same key as version 1.
    /// </summary>
    [JsonIgnore]
    public string Key => $"{MaterialCode}|{MaterialCustomerCode}|{MaterialSiteCode}|{MaterialVersion ?? 1}";

    [JsonIgnore]
    public bool IsIngredient => MaterialTypeName == BestmixDomainType.Ingredient.Name;

    [JsonIgnore]
    public bool IsProduct => MaterialTypeName == BestmixDomainType.Product.Name;
}
