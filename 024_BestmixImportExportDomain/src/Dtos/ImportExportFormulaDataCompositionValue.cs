/*
 * Carries one material of a formula's data: its type name, code, customer, site and version, its
 * consumption, a Visual value and a swing constraint range given as minimum and maximum.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaDataCompositionValue
{
    public string MaterialTypeName { get; set; }
    public string MaterialCode { get; set; }
    public string MaterialCustomerCode { get; set; }
    public string MaterialSiteCode { get; set; }
    public int? MaterialVersion { get; set; }
    public double? Consumption { get; set; }
    public double? Visual { get; set; }
    public double? SwingConstraintMin { get; set; }
    public double? SwingConstraintMax { get; set; }
}
