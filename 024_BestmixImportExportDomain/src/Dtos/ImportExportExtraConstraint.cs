namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A material with its factor on one side of an internal material constraint.
/// </summary>
public class ImportExportExtraConstraint
{
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialSiteCode { get; set; }
    public int? MaterialVersion { get; set; }
    public string MaterialTypeName { get; set; }
    public double? Factor { get; set; }
}
