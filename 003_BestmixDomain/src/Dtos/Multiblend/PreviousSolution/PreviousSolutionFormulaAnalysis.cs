/*
 * Stores one nutrient analysis value of a previous solution formula, with the constraint type
 * given by name. It is read-only after construction.
 */
namespace Bestmix.Domain.Dtos.Multiblend.PreviousSolution;

public struct PreviousSolutionFormulaAnalysis
{
    public PreviousSolutionFormulaAnalysis(int nutrientId, string nutrientConstraintTypeName, double? value)
    {
        NutrientId = nutrientId;
        NutrientConstraintTypeName = nutrientConstraintTypeName;
        Value = value;
    }

    public int NutrientId { get; }

    public string NutrientConstraintTypeName { get; }

    public double? Value { get; }
}
