/*
 * Holds the nutrient analysis of one production-order snapshot as a list of SnapshotAnalysisData.
 * Each entry pairs a nutrient id and a constraint type with a nullable value and the number of
 * decimals to show it with.
 */
using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrderSnapshotAnalysisData
{
    public ProductionOrderSnapshotAnalysisData()
    {
        // Created here and exposed without a setter, so callers add to this list rather than
        // replace it.
        SnapshotAnalysisData = new List<SnapshotAnalysisData>();
    }

    public List<SnapshotAnalysisData> SnapshotAnalysisData { get; }
}

public class SnapshotAnalysisData
{
    public SnapshotAnalysisData(int nutrientId, BestmixFormulaNutrientValueType nutrientConstraintType, double? value, int numberOfDecimals)
    {
        NutrientId = nutrientId;
        NutrientConstraintType = nutrientConstraintType;
        Value = value;
        NumberOfDecimals = numberOfDecimals;
    }

    public int NutrientId { get; }
    public BestmixFormulaNutrientValueType NutrientConstraintType { get; }
    public double? Value { get; }
    public int NumberOfDecimals { get; }
}
