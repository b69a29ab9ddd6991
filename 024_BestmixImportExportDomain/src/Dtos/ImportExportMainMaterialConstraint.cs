/*
 * Names one main material of a formula by code, customer, site and version. Its Key, kept out of
 * JSON, joins these four with '|' and counts a missing version as 1, so code M with version null
 * gives "M|||1".
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A main material of a formula.
/// </summary>
public class ImportExportMainMaterialConstraint : IHasImportExportMaterial
{
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialSiteCode { get; set; }
    public int? MaterialVersion { get; set; }

    [JsonIgnore]
    public string Key => $"{MaterialCode}|{MaterialCustomerCode}|{MaterialSiteCode}|{MaterialVersion ?? 1}";
}
