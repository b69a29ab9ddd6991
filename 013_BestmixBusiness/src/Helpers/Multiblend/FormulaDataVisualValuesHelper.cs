/*
 * Supplies display helpers for multiblend formulas. Three unit converters are built through
 * UnitConverterFactory on first request and cached per instance. Static methods turn stored
 * fractions into display values: factor 100 for percentual formulas, and a composition factor that
 * depends on whether composition is shown in percent or on batch weight.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed class FormulaDataVisualValuesHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// These stay null until the matching getter first runs; each getter then builds its converter
    /// once and returns the same instance on later calls.
    /// </summary>
    private UnitConverterComposition _unitConverterComposition;
    private UnitConverterConsumption _unitConverterConsumption;
    private UnitConverterNutrient _unitConverterNutrient;

    public FormulaDataVisualValuesHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task<UnitConverterComposition> GetUnitConverterComposition()
    {
        _unitConverterComposition ??= await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        return _unitConverterComposition;
    }

    public async Task<UnitConverterConsumption> GetUnitConverterConsumption()
    {
        _unitConverterConsumption ??= await UnitConverterFactory.BuildUnitConsumptionConverter(_businessServices);
        return _unitConverterConsumption;
    }

    public async Task<UnitConverterNutrient> GetUnitConverterNutrient()
    {
        _unitConverterNutrient ??= await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
        return _unitConverterNutrient;
    }

    /// <summary>
    /// Example: a percentual formula with 0.25 returns 25. With apply false, a null amount, or a
    /// non-percentual formula, the input comes back unchanged.
    /// </summary>
    public double? ApplyFactor100(FormulaData formula, double? visualAmount, bool apply = true)
    {
        if (apply && visualAmount.HasValue && formula.IsPercentual)
        {
            visualAmount = visualAmount * 100;
        }

        return visualAmount;
    }

    /// <summary>
    /// In case of % batchweight , multiply by 100, otherwise in formula concentration composition type
    /// </summary>
    public static double ApplyCompositionDisplayFactor(RecipeMultiblend recipeMultiblend, string compositionDisplayTypeName)
    {
        // "InPercent" keeps 100. "OnBatchWeight" uses the visual batch weight, e.g. 2000, or 0
        // when none is set, which zeroes any value scaled by it.
        double factor = 100;
        if (ToBatchWeight(compositionDisplayTypeName))
        {
            factor = recipeMultiblend.VisualBatchWeight ?? 0d;
        }
        return factor;
    }

    /// <summary>
    /// In case of % batchweight , multiply by 100, otherwise in formula concentration composition type
    /// </summary>
    public static double ApplyCompositionDisplayFactor(FormulaData mainFormula)
    {
        double factor = 100;
        if (ToBatchWeight(mainFormula))
        {
            factor = mainFormula.VisualBatchWeight ?? 0d;
        }
        return factor;
    }

    public static bool ToBatchWeight(FormulaData mainFormula)
    {
        return ToBatchWeight(mainFormula.Model.CompositionDisplayTypeName);
    }

    public static bool ToBatchWeight(string compositionDisplayTypeName)
    {
        // Only the two known names are accepted; any other value, null included, throws
        // NotImplementedException.
        bool toBatchWeight = compositionDisplayTypeName switch
        {
            "OnBatchWeight" => true,
            "InPercent" => false,
            var unsupported => throw new NotImplementedException("BestmixCompositionDisplayType " + unsupported)
        };
        return toBatchWeight;
    }
}
