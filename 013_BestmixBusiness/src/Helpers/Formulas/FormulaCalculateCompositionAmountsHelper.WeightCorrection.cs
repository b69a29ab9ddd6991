/*
 * Keeps a formula's composition summing to its target by moving the difference onto one chosen
 * material. That material is a floater constraint's material when one exists; otherwise it can be
 * the material with the highest visual percentage. When the main formula is formulated as a
 * concentrate, its first concentrate sub-formula's materials join the search and the sum in place
 * of the main formula's concentrate entries. CorrectWeight balances absolute base amounts against
 * the evaporation-based total. Correct100Percent balances visual percentages against the display
 * factor. The two percentage setters write a material's amounts and then recalculate the visual
 * amounts that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculateCompositionAmountsHelper
{
    #region visual amounts
    /// <summary>
    /// Moves the weight difference onto one material so the base absolute amounts reach the target
    /// total. dontCorrectCompositionValue is kept out of the choice, so the value the caller just
    /// edited is not rewritten. The result is written through SetVisualAmountAbsoluteMain in
    /// main-formula display units.
    /// </summary>
    public async Task CorrectWeight(Formula mainFormula, Formula formula, bool executeAfterChangedComposition, CompositionValue dontCorrectCompositionValue, double? targetTotal = null)
    {
        // After this, formula refers to mainFormula itself whenever the two stand for the same
        // formula, so later reads and writes use the main instance.
        var isMainFormula = FormulaHelper.IsMainFormula(mainFormula, formula);
        if (isMainFormula)
        {
            formula = mainFormula;
        }
        if (formula.IsPercentual || formula.HasAbsoluteComposition)
        {
            bool correctMaterialInConcentrate = false;
            // The first composition value whose DomainKey matches a floater constraint is chosen;
            // with several floaters, the Join order decides.
            CompositionValue correctCompositionValue =
                formula.MaterialConstraints.Where(x => x.IsFloater).Join(
                    formula.Composition.Where(x => x != dontCorrectCompositionValue),
                    x => x.DomainKey, y => y.DomainKey, (x, y) => y).FirstOrDefault();
            IEnumerable<CompositionValue> composition = formula.Composition;
            // Only the main formula formulated as a concentrate looks into a sub-formula, and only
            // the first included sub-formula flagged IsConcentrate is used.
            Formula subFormula = isMainFormula && mainFormula.FormulateAsConcentrate ? (Formula)mainFormula.IncludedSubFormulas.FirstOrDefault(x => ((Formula)x).IsConcentrate) : null;
            if (subFormula != null)
            {
                if (correctCompositionValue == null)
                {
                    correctCompositionValue =
                        subFormula.MaterialConstraints.Where(x => x.IsFloater).Join(
                            subFormula.Composition.Where(x => x != dontCorrectCompositionValue),
                            x => x.DomainKey, y => y.DomainKey, (x, y) => y).FirstOrDefault();
                    if(correctCompositionValue != null)
                    {
                        correctMaterialInConcentrate = true;
                    }
                }
                // The main formula's concentrate rows are swapped for the concentrate's own
                // materials, so the sum below counts those materials instead of the concentrate as
                // one block.
                composition = composition.Where(x => !x.IsConcentrate).Concat(subFormula.Composition).ToList();
            }

            // The highest-amount fallback applies only to a purely percentual formula with
            // AutocorrectHighestAmount set. If no floater is found otherwise, nothing is
            // corrected.
            if (correctCompositionValue == null && formula.AutocorrectHighestAmount && formula.IsPercentual && !formula.HasAbsoluteComposition)
            {
                correctCompositionValue = composition.Where(x => x != dontCorrectCompositionValue).OrderByDescending(x => (isMainFormula ? x.VisualAmountPercentageMain : x.VisualAmountPercentage).GetValueOrDefault()).FirstOrDefault();
                if (subFormula != null && correctCompositionValue != null)
                {
                    // A value absent from the main composition must have come from the concentrate
                    // sub-formula, so it is written there.
                    correctMaterialInConcentrate = !mainFormula.Composition.Any(x => x == correctCompositionValue);
                }
            }
            if (correctCompositionValue != null)
            {
                // A zero sum is skipped, since an empty or all-zero composition gives no basis for
                // balancing.
                var sum = composition.Sum(x => x.AmountAbsolute.GetValueOrDefault());
                if (Math.Abs(sum) > 0.000000001)
                {
                    // An explicit targetTotal wins. Otherwise the target is EvaporationFactor
                    // times TotalWeight for an absolute composition, else EvaporationFactor alone.
                    // For example, sum 0.98 with EvaporationFactor 1 gives delta 0.02.
                    double currentTotal = targetTotal ?? (formula.HasAbsoluteComposition ? formula.EvaporationFactor * formula.TotalWeight.GetValueOrDefault() : formula.EvaporationFactor);
                    double delta = currentTotal - sum;
                    if (Math.Abs(delta) > 0.000000001)
                    {
                        var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
                        double? factor100 = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1);
                        // The whole delta goes onto the chosen material. Continuing the example, a
                        // base amount of 0.30 becomes 0.32, which is converted to the unit system
                        // and scaled by the main formula's factor100.
                        double? valueNew = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(correctCompositionValue.AmountAbsolute.GetValueOrDefault() + delta) * factor100;
                        await SetVisualAmountAbsoluteMain(mainFormula, formula, correctCompositionValue.MaterialTypedId, correctMaterialInConcentrate, null, valueNew, false, true);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sets one material's percentage in formula, creating the composition entry if the material is
    /// not there yet. It derives the base absolute amount and the visual absolute amount from that
    /// percentage, then refreshes dependent visual amounts.
    /// </summary>
    public async Task SetVisualAmountPercentage(Formula mainFormula, Formula formula, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldnameOriginal, bool correct100Percent, double? value)
    {
        // A cleared field counts as 0%.
        if (value == null)
        {
            value = 0;
        }
        var compositionValue = formula.Composition.Find(materialTypedId, isConcentrate);
        if (compositionValue == null)
        {
            compositionValue = new CompositionValue(materialTypedId, isConcentrate);
            formula.Composition.Add(compositionValue);
        }

        var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        bool updateVisualAbsoluteMain = false;
        // For a non-percentual sub-formula edited through its absolute field, value is an absolute
        // amount. It is stored as such, then turned into a percentage.
        if (!FormulaHelper.IsMainFormula(mainFormula, formula) && fieldnameOriginal == nameof(CompositionValue.VisualAmountAbsolute) && !formula.IsPercentual)
        {
            updateVisualAbsoluteMain = true;
            compositionValue.AmountBaseName = BestmixAmountBase.Absolute.Name;
            compositionValue.AmountAbsolute = unitCompositionConverter.ConvertValueFromUnitSystemToBase(value);
            var absoluteTotal = CalculateAmountAbsoluteTotal(mainFormula, formula);
            // Percentage equals the entered absolute divided by the total over the display factor.
            // For example, 20 with a total of 80 and a display factor of 100 gives 20 / 0.8 = 25.
            value = value / (absoluteTotal / _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula));
        }
        else
        {
            // A null or unknown field name yields plain Percentage. Reference-nutrient basis is
            // used only when the sub-formula shares the main formula's reference nutrient.
            compositionValue.AmountBaseName = fieldnameOriginal == nameof(CompositionValue.VisualAmountAbsoluteDMMain) ? BestmixAmountBase.PercentageOnDryMatter.Name : 
                fieldnameOriginal == nameof(CompositionValue.VisualAmountAbsoluteRefMain) && formula.ReferenceNutrientId == mainFormula.ReferenceNutrientId ? BestmixAmountBase.PercentageOnReferenceNutrient.Name : BestmixAmountBase.Percentage.Name;
            compositionValue.AmountAbsolute = CalculateNewAmount(mainFormula, formula, value);
        }
        // The visual absolute amount is always derived again from the stored base amount, so both
        // views stay consistent.
        compositionValue.VisualAmountAbsolute = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, formula, compositionValue.AmountAbsolute));
        compositionValue.VisualAmountPercentage = value;
        if (FormulaHelper.IsMainFormula(mainFormula, formula))
        {
            compositionValue.VisualAmountPercentageMain = value;
        }
        // At most one recalculation path runs. The absolute path refreshes this formula's
        // percentages before the main formula; otherwise correction runs only when requested.
        if (updateVisualAbsoluteMain)
        {
            CalculateVisualAmountsFormulaAbsolutePercentage(mainFormula, formula, unitCompositionConverter);
            await CalculateVisualAmountsMain(mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true);
        }
        else if (correct100Percent)
        {
            // The nested correction passes false for executeAfterChangedComposition.
            // Correct100Percent calls back into this setter with correct100Percent false, so the
            // recursion stops after one level.
            await Correct100Percent(mainFormula, formula, false);
            await CalculateVisualAmountsMain(mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true);
        }
        // Reached on every path, so external sum formulas follow each edit.
        await CalculateVisualAmountsExternalSumFormula(mainFormula);
    }
    /// <summary>
    /// Sets a material's percentage relative to the main formula. The change is carried through the
    /// flattened composition, and the main-level absolute amounts of the affected sub-formulas are
    /// updated. If no flattened entry matches, only the external sum formulas are recalculated.
    /// </summary>
    public async Task SetVisualAmountPercentageMain(Formula mainFormula, Formula formula, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldnameOriginal, bool correct100Percent, double? value)
    {
        if (value == null)
        {
            value = 0;
        }
        var flattenedComposition = GetFlattenedComposition(mainFormula);
        var formulaTypedId = formula.GetTypedId();
        // The entry is matched by its parent formula and material.
        var flattenedCompositionValue = flattenedComposition.FirstOrDefault(x => x.ParentFormulaTypedId == formulaTypedId && x.CompositionValue.MaterialTypedId == materialTypedId);
        if (flattenedCompositionValue != null)
        {
            flattenedCompositionValue.CompositionValue.VisualAmountPercentageMain = value;
            // Same basis rules as in SetVisualAmountPercentage, with one addition: an edit made in
            // the main-percentage field itself is stored as PercentageMain.
            flattenedCompositionValue.CompositionValue.AmountBaseName = fieldnameOriginal == nameof(CompositionValue.VisualAmountAbsoluteDMMain) ? BestmixAmountBase.PercentageOnDryMatter.Name :
                    fieldnameOriginal == nameof(CompositionValue.VisualAmountAbsoluteRefMain) && formula.ReferenceNutrientId == mainFormula.ReferenceNutrientId ? BestmixAmountBase.PercentageOnReferenceNutrient.Name :
                    fieldnameOriginal == nameof(CompositionValue.VisualAmountPercentageMain) ? BestmixAmountBase.PercentageMain.Name : BestmixAmountBase.Percentage.Name;
            var flattenedCompositionValueMain = UpdateVisualAmountPercentageMainValues(mainFormula, formulaTypedId, flattenedComposition);

            var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            double? factor100 = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1);
            // The new main-level absolute amount is computed against the main formula. Its
            // difference from the previous value is the delta that
            // UpdateVisualAmountAbsoluteMainValues spreads, and that call collects the
            // sub-formulas whose amounts it touched.
            var valueNew = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(CalculateNewAmount(mainFormula, mainFormula, value)) * factor100;
            var delta = valueNew - flattenedCompositionValue.CompositionValue.VisualAmountAbsoluteMain.GetValueOrDefault();
            flattenedCompositionValue.CompositionValue.VisualAmountAbsoluteMain = valueNew;
            var subFormulasAbsoluteToUpdate = new List<NorrorelTypedId>();
            UpdateVisualAmountAbsoluteMainValues(mainFormula, formulaTypedId, flattenedComposition, delta, subFormulasAbsoluteToUpdate);
            // These lines run after the absolute update, so they read whatever
            // VisualAmountAbsoluteMain that update left. The base amount is recovered by undoing
            // factor100 and converting back to base units, and the local percentage is set equal
            // to the main percentage.
            flattenedCompositionValueMain.CompositionValue.AmountAbsolute = unitCompositionConverter.ConvertValueFromUnitSystemToBase(flattenedCompositionValueMain.CompositionValue.VisualAmountAbsoluteMain) / factor100;
            flattenedCompositionValueMain.CompositionValue.VisualAmountAbsolute = unitCompositionConverter.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, formula, flattenedCompositionValueMain.CompositionValue.AmountAbsolute));
            flattenedCompositionValueMain.CompositionValue.VisualAmountPercentage = flattenedCompositionValueMain.CompositionValue.VisualAmountPercentageMain;

            // Each touched sub-formula rebuilds its amounts from the main-level absolutes, then
            // its own visual amounts.
            foreach (var subFormulesAbsoluteToUpdate in subFormulasAbsoluteToUpdate)
            {
                var currentSubRecipe = mainFormula.GetSubFormula(subFormulesAbsoluteToUpdate);
                await CalculateAmountFromVisualAmountAbsoluteMain(mainFormula, currentSubRecipe);
                await CalculateVisualAmountsFormula(mainFormula, (Formula)currentSubRecipe);
            }
            // A concentrate is balanced internally before the main formula, so the main correction
            // sees its corrected amounts.
            if (correct100Percent && formula.IsConcentrate)
            {
                await Correct100Percent(mainFormula, formula, false);
            }
            if (correct100Percent)
            {
                await Correct100Percent(mainFormula, mainFormula, false);
                await CalculateVisualAmountsMain(mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true);
            }
        }
        await CalculateVisualAmountsExternalSumFormula(mainFormula);
    }
    /// <summary>
    /// Brings the visual percentages back to the display factor by adding the difference to one
    /// material. It reports whether the evaluation equation should run afterwards.
    /// </summary>
    public async Task<ExecutedFormulaFunctionResult> Correct100Percent(Formula mainFormula, Formula formula, bool executeAfterChangedComposition)
    {
        var isMainFormula = FormulaHelper.IsMainFormula(mainFormula, formula);
        if (isMainFormula)
        {
            formula = mainFormula;
        }
        bool runEvaluationEquation = false;
        // Sub-formulas are always considered. The main formula is considered only when it is
        // percentual, or has an absolute composition with a floater set.
        if (formula.IsPercentual || !isMainFormula || (formula.HasAbsoluteComposition && formula.FloaterId != null))
        {
            bool correctMaterialInConcentrate = false;
            CompositionValue correctCompositionValue =
                formula.MaterialConstraints.Where(x => x.IsFloater).Join(
                    formula.Composition,
                    x => x.DomainKey, y => y.DomainKey, (x, y) => y).FirstOrDefault();
            IEnumerable<CompositionValue> composition = formula.Composition;
            Formula subFormula = isMainFormula && mainFormula.FormulateAsConcentrate ? (Formula)mainFormula.IncludedSubFormulas.FirstOrDefault(x => ((Formula)x).IsConcentrate) : null;
            if (subFormula != null)
            {
                if (correctCompositionValue == null)
                {
                    correctCompositionValue =
                        subFormula.MaterialConstraints.Where(x => x.IsFloater).Join(
                            subFormula.Composition,
                            x => x.DomainKey, y => y.DomainKey, (x, y) => y).FirstOrDefault();
                    if (correctCompositionValue != null)
                    {
                        correctMaterialInConcentrate = true;
                    }
                }
                composition = composition.Where(x => !x.IsConcentrate).Concat(subFormula.Composition).ToList();
            }

            // Here the highest-amount fallback also applies to any non-percentual formula, not
            // only when AutocorrectHighestAmount is set.
            if (correctCompositionValue == null && (!formula.IsPercentual || formula.AutocorrectHighestAmount))
            {
                correctCompositionValue = composition.OrderByDescending(x => (isMainFormula ? x.VisualAmountPercentageMain : x.VisualAmountPercentage).GetValueOrDefault()).FirstOrDefault();
                if (subFormula != null && correctCompositionValue != null)
                {
                    correctMaterialInConcentrate = !mainFormula.Composition.Any(x => x == correctCompositionValue);
                }
            }
            if (correctCompositionValue != null)
            {
                // The main formula sums main-relative percentages, and a sub-formula sums its own.
                // For example, a display factor of 100 and a sum of 98.5 give a delta of 1.5, so a
                // chosen 40 becomes 41.5.
                var sum = composition.Sum(x => (isMainFormula ? x.VisualAmountPercentageMain : x.VisualAmountPercentage).GetValueOrDefault());
                double delta = _formulaHelper.ApplyCompositionDisplayFactor(mainFormula, formula) - sum;
                // Differences within 1e-9 count as balanced, so rounding residue does not trigger
                // a rewrite.
                if (Math.Abs(delta) > 0.000000001)
                {
                    // A material taken from the concentrate is written on the concentrate
                    // sub-formula, relative to the main formula, so the flattened main amounts
                    // follow.
                    if (correctMaterialInConcentrate)
                    {
                        await SetVisualAmountPercentageMain(mainFormula, subFormula, correctCompositionValue.MaterialTypedId, true, null, false, correctCompositionValue.VisualAmountPercentageMain.GetValueOrDefault() + delta);
                    }
                    else
                    {
                        await SetVisualAmountPercentage(mainFormula, formula, correctCompositionValue.MaterialTypedId, false, null, false, correctCompositionValue.VisualAmountPercentage.GetValueOrDefault() + delta);
                    }
                    // Only callers that ask for it rerun the after-change processing. Only then
                    // can the evaluation equation be flagged, and only if the main formula has
                    // one.
                    if (executeAfterChangedComposition)
                    {
                        await _formulaHelper.AfterChangedComposition(mainFormula, false, true, true);
                        runEvaluationEquation = mainFormula.EvaluationEquationId != null;
                    }
                    // Any applied correction marks the main formula's optimization result as
                    // invalid.
                    _formulaHelper.SetOptimizationInvalid(mainFormula, null);
                }
            }
        }
        // The result is false when nothing was corrected or no after-change processing ran.
        return new ExecutedFormulaFunctionResult(runEvaluationEquation);
    }
    #endregion
}
