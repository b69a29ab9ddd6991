/*
 * Immutable analysis value of one nutrient in a snapshot, with its constraint type and number of
 * decimals. Only the constructor sets _initialized, so a default instance such as
 * default(SnapshotAnalysisNodeData) shows an empty DisplayValue.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Snapshot;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;

public struct SnapshotAnalysisNodeData : IHasDisplayValue
{
    private readonly bool _initialized;

    public SnapshotAnalysisNodeData(int nutrientId, BestmixFormulaNutrientValueType nutrientConstraintType, double? value, int numberOfDecimals)
    {
        NutrientId = nutrientId;
        NutrientConstraintType = nutrientConstraintType;
        Value = value;
        NumberOfDecimals = numberOfDecimals;
        _initialized = true;
    }

    public int NutrientId { get; }
    public BestmixFormulaNutrientValueType NutrientConstraintType { get; }
    public double? Value { get; }
    public int NumberOfDecimals { get; }

    public string DisplayValue
    {
        get
        {
            if (!_initialized)
            {
                return string.Empty;
            }

            // NumberOfDecimals is not applied here; Value uses default string formatting.
            return $"NutrientId: {NutrientId}, NutrientConstraintType: {NutrientConstraintType}, Value: {Value}";
        }
    }
}
