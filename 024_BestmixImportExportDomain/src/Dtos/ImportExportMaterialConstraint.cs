/*
 * Describes a constraint on one material: its identity and type, the constraint type, whether it
 * is used, a minimum and maximum, and a lower and upper limit.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A constraint on one material of a formula.
/// </summary>
public class ImportExportMaterialConstraint : IHasImportExportMaterial
{
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialSiteCode { get; set; }
    public int? MaterialVersion { get; set; }
    public string MaterialDescription { get; set; }
    public string MaterialTypeName { get; set; }
    public string ConstraintTypeName { get; set; }
    public bool? Use { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? LowerLimit { get; set; }
    public double? UpperLimit { get; set; }

    /// <summary>
    /// Kept out of JSON; joins code, customer, site and version with '|', and a null version counts
    /// as 1. For example, M, C, S with no version gives "M|C|S|1", the same key as version 1.
    /// </summary>
    [JsonIgnore]
    public string Key => $"{MaterialCode}|{MaterialCustomerCode}|{MaterialSiteCode}|{MaterialVersion ?? 1}";
}
