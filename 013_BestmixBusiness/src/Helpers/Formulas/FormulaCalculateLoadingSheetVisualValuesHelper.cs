/*
 * Converts the loading sheet batch weight and its from, till and step range from base units into
 * the current unit system for display. A new converter is built on each call. If any one of the
 * three override values is set, all three displayed range values come from the overrides,
 * including any that are null. Otherwise they come from the standard range, so the two sources are
 * never mixed.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaCalculateLoadingSheetVisualValuesHelper(IBestmixSharedBusinessServices businessServices)
{
    private readonly IBestmixSharedBusinessServices _businessServices = businessServices;

    #region Loading Sheet Visualization

    public async Task CalculateLoadingSheetVisualValues(Formula formula)
    {
        var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

        formula.VisualLoadingSheetBatchWeight = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(formula.LoadingSheetBatchWeight);

        // Any single non-null override switches all three range fields to the override values.
        var overrideWeightSpecified = formula.OverrideLoadingSheetBatchWeightFrom != null ||
                                      formula.OverrideLoadingSheetBatchWeightTill != null ||
                                      formula.OverrideLoadingSheetBatchWeightStep != null;

        formula.VisualLoadingSheetBatchWeightFrom = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(overrideWeightSpecified
            ? formula.OverrideLoadingSheetBatchWeightFrom
            : formula.LoadingSheetBatchWeightFrom);

        formula.VisualLoadingSheetBatchWeightTill = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(overrideWeightSpecified
            ? formula.OverrideLoadingSheetBatchWeightTill
            : formula.LoadingSheetBatchWeightTill);

        formula.VisualLoadingSheetBatchWeightStep = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(overrideWeightSpecified
            ? formula.OverrideLoadingSheetBatchWeightStep
            : formula.LoadingSheetBatchWeightStep);
    }

    #endregion
}
