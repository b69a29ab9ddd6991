/*
 * Describes a constraint on one nutrient in one unit: the constraint type, whether it is used, a
 * minimum and maximum, lower and upper limits, and a target, all optional.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A constraint on one nutrient of a formula.
/// </summary>
public class ImportExportNutrientConstraint
{
    public string NutrientCode { get; set; }
    public string NutrientDescription { get; set; }
    public string UnitCode { get; set; }
    public string ConstraintTypeName { get; set; }
    public bool? Use { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? LowerLimit { get; set; }
    public double? UpperLimit { get; set; }
    public double? Target { get; set; }
}
