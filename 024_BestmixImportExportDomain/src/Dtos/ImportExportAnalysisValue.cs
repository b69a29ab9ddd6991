namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// One nutrient value, by nutrient and unit code.
/// </summary>
public class ImportExportAnalysisValue
{
    public string NutrientCode { get; set; }
    public string NutrientDescription { get; set; }
    public string UnitCode { get; set; }
    public double? Value { get; set; }
    public bool? SupplyFromEquation { get; set; }
}
