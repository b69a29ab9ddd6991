/*
 * Static helpers for the formula loading sheet. They validate and count a from/till/step range and
 * orient its step. They scale amounts when the sheet is composed by number of animals and decide
 * which material takes the correction. They also resolve a material's rounding factor through a
 * fixed fallback chain.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Contains helper methods for FormulaLoadingSheetForm
/// </summary>
public static class FormulaLoadingSheetHelper
{
    /// <summary>
    /// Returns true if the from, till and step are valid, false otherwise.
    /// </summary>
    public static bool ValidFromTillStep(double? from, double? till, double? step)
    {
        // Valid only when step is present and non-zero and both bounds are present; from equal to
        // till still counts as valid.
        if (step != null && step != 0 && from != null)
        {
            return till != null;
        }

        return false;
    }

    public static int GetNumberOfSteps(double from, double till, double step)
    {
        step = Math.Abs(step);
        // The step sign is ignored and the span is measured as an absolute difference. The added
        // step/100 and 0.001 absorb floating-point shortfall before truncation. Example: from 0,
        // till 10, step 2.5 gives (10 + 0.025) / 2.5 + 1.001 = 5.011, truncated to 5 values (0,
        // 2.5, 5, 7.5, 10).
        return (int)(((Math.Abs(till - from)) + step / 100) / step + 1.001);
    }

    public static double? NormalizeStep(double? from, double? till, double? step)
    {
        // Flips the step sign so it points from "from" toward "till": from 10, till 0, step 2
        // gives -2. If any operand is null, the lifted comparisons are false and step is returned
        // unchanged.
        if (from > till && step > 0 || from < till && step < 0)
        {
            step *= -1;
        }
        return step;
    }

    public static double ApplyAmountFedAndRestFeed(Formula formula, double amount)
    {
        // Only the NumberOfAnimals composition scales the amount: it is multiplied by amount fed
        // (default 1) and by 1 plus refusal (default 0). Example: 2 × 3 × 1.1 = 6.6. Any other
        // composition returns the amount unchanged.
        if (formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name)
        {
            amount *= formula.LoadingSheetAmountFed.GetValueOrDefault(1);
            amount *= 1 + formula.LoadingSheetRefusal.GetValueOrDefault();
        }
        return amount;
    }

    /// <summary>
    /// Nullable variant of the same scaling; a null amount stays null through the lifted
    /// multiplications.
    /// </summary>
    public static double? ApplyAmountFedAndRestFeed(Formula formula, double? amount)
    {
        if (formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name)
        {
            amount *= formula.LoadingSheetAmountFed.GetValueOrDefault(1);
            amount *= 1f + formula.LoadingSheetRefusal.GetValueOrDefault();
        }
        return amount;
    }

    public static bool MustCorrectOnFloaterOrHighestAmount(Formula formula, NorrorelTypedId materialTypedId, bool isConcentrate, NorrorelTypedId? materialIdWithBiggestAmount, bool isConcentrateWithBiggestAmount)
    {
        // With BatchWeight, the material that takes the correction is the configured floater,
        // matched by id and concentrate flag. Only when no floater is set does the material with
        // the biggest amount take it.
        if (formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.BatchWeight.Name)
        {
            return materialTypedId == formula.LoadingSheetFloaterTypedId && isConcentrate == formula.FormulaFloaterIsConcentrate
                || formula.LoadingSheetFloaterTypedId == null && materialTypedId == materialIdWithBiggestAmount && isConcentrate == isConcentrateWithBiggestAmount;
        }
        if (formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name)
        {
            // With NumberOfAnimals, an absolute composition never corrects; otherwise the
            // biggest-amount material does. Any other composition returns false.
            return formula.HasAbsoluteComposition
                ? false
                : materialTypedId == materialIdWithBiggestAmount && isConcentrate == isConcentrateWithBiggestAmount;
        }
        return false;
    }

    public static string? GetRoundingFactor(Formula formula, MaterialProductionPropertiesCollection customerProductionProperties, Dictionary<int, ProductionProperties> siteRoundingFactors, CompositionValue material)
    {
        var materialDomainKey = material.DomainKey;
        var materialId = material.Id;
        // The first non-null value wins, in this order: the formula's per-material loading sheet
        // rounding factor, the formula's own customer production properties, the passed customer
        // properties (both by domain key), then site rounding factors by numeric id. The result is
        // null when all four lack one.
        var result = formula.FormulaMaterialInfos.GetByDomainKey(materialDomainKey)?.LoadingSheetRoundingFactor;
        result ??= formula.CustomerProductionProperties?.GetValueForKey(materialDomainKey)?.RoundingFactor;
        result ??= customerProductionProperties.GetByDomainKey(materialDomainKey)?.RoundingFactor;
        result ??= siteRoundingFactors.GetValueForKey(materialId)?.RoundingFactor;
        return result;
    }

    /// <summary>
    /// Same fallback chain as the overload above, with the domain key and id passed directly
    /// instead of read from a CompositionValue.
    /// </summary>
    public static string? GetRoundingFactor(Formula formula, MaterialProductionPropertiesCollection customerProductionProperties, Dictionary<int, ProductionProperties> siteRoundingFactors, string materialDomainKey, int materialId)
    {
        var result = formula.FormulaMaterialInfos.GetByDomainKey(materialDomainKey)?.LoadingSheetRoundingFactor;
        result ??= formula.CustomerProductionProperties?.GetValueForKey(materialDomainKey)?.RoundingFactor;
        result ??= customerProductionProperties.GetByDomainKey(materialDomainKey)?.RoundingFactor;
        result ??= siteRoundingFactors.GetValueForKey(materialId)?.RoundingFactor;
        return result;
    }
}
