/*
 * Bounds one nutrient in a given unit, value type and requirement; Minimum and Maximum may each be
 * null independently.
 */
namespace Bestmix.ImportExport.Domain.Dtos.Filter;

public class ImportExportNutrientCondition
{
    public string NutrientCode { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public string NutrientValueTypeName { get; set; }
    public string NutrientRequirementName { get; set; }
    public string UnitCode { get; set; }
}
