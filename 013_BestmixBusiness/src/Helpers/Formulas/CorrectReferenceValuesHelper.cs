/*
 * Propagates a composition's reference amounts from a sub-formula up through each formula that
 * contains it inside a main formula, and rebuilds the derived percentages at each level. For every
 * composition value, CorrectReferenceValues climbs upward twice. The first climb scales dry-matter
 * and reference amounts by each level's evaporation factor. The second adds factor times the
 * value's amounts onto the parent's entry for the child and recomputes the child's shares.
 * FindFormulaInComposition supplies each parent by a depth-first search from the main formula, and
 * the climb stops at the first formula that no entry refers to. All changes are made in place on
 * the passed formulas and composition values.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class CorrectReferenceValuesHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public CorrectReferenceValuesHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// The sign of factor steers both climbs: zero or positive multiplies by evaporation factors,
    /// negative divides, and factor itself scales the amounts added to each parent entry. When
    /// compositionValuesToAdd is the same list instance as compositionValues, evaporation scaling
    /// lands on each value itself. recalculateMain adds the concentrate refresh and the
    /// main-relative visual percentages.
    /// </summary>
    public void CorrectReferenceValues(Formula mainFormula, Formula formula, List<CompositionValue> compositionValues, List<CompositionValue> compositionValuesToAdd, double factor, UnitConverterComposition unitConverterComposition, bool recalculateMain = false)
    {
        var helper = new FormulaHelper(_businessServices);
        // Computed once before the loop because it is only used for the main-relative percentages
        // at the end.
        var factorMain = helper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);

        foreach (var compositionValue in compositionValues)
        {
            if (recalculateMain)
            {
                // This tests the passed formula, not the current value, so every value in the call
                // takes the same branch.
                if (formula.IsConcentrate)
                {
                    compositionValue.ReferenceIngoingWeightConcentrate = compositionValue.ReferenceAmountAbsoluteMain;
                    compositionValue.ReferenceVisualIngoingWeightConcentrate = compositionValue.ReferenceVisualAmountAbsoluteMain;

                    // Only the first concentrate sub-recipe is refreshed. Shares are ingoing
                    // weight over the total, e.g. weights 2 and 6 give 0.25 and 0.75. Visual
                    // shares are also multiplied by the display factor, and a zero total yields 0
                    // instead of dividing.
                    var mainConcentrateFormula = mainFormula.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
                    if (mainConcentrateFormula != null)
                    {
                        var totalFactor = helper.ApplyCompositionDisplayFactor(mainFormula, mainConcentrateFormula);
                        var totalRefInWeight = mainConcentrateFormula.Composition.Sum(x => x.ReferenceIngoingWeightConcentrate ?? 0);
                        var totalVisualRefInWeight = mainConcentrateFormula.Composition.Sum(x => x.ReferenceVisualIngoingWeightConcentrate ?? 0);
                        mainConcentrateFormula.Composition.ForEach(x =>
                        {
                            x.ReferencePercentConcentrate = totalRefInWeight != 0 ? x.ReferenceIngoingWeightConcentrate / totalRefInWeight : 0;
                            x.ReferenceVisualPercentConcentrate = totalVisualRefInWeight != 0 ? x.ReferenceVisualIngoingWeightConcentrate / totalVisualRefInWeight * totalFactor : 0;
                        });
                    }
                }
                else
                {
                    compositionValue.ReferenceIngoingWeightConcentrate = null;
                    compositionValue.ReferenceVisualIngoingWeightConcentrate = null;
                    compositionValue.ReferencePercentConcentrate = null;
                    compositionValue.ReferenceVisualPercentConcentrate = null;
                }
            }

            var currentFormula = formula;

            // First climb: evaporation scaling only, so the second climb adds amounts that already
            // reflect every enclosing level.
            do
            {
                var (foundFormula, compositionToReplace) = FindFormulaInComposition(mainFormula, currentFormula);
                // A null entry means nothing contains currentFormula. An evaporation factor of
                // exactly 1 would leave the amounts unchanged, so it is skipped.
                if (compositionToReplace != null && currentFormula.EvaporationFactor != 1)
                {
                    // This is a reference comparison of the two lists. With separate lists, the
                    // matching entry is found by MaterialTypedId, and the step is skipped if none
                    // exists.
                    var compositionValueMaxValues = compositionValuesToAdd == compositionValues ? compositionValue : compositionValuesToAdd.FirstOrDefault(x => x.MaterialTypedId == compositionValue.MaterialTypedId);
                    if (compositionValueMaxValues != null)
                    {
                        // Only the DM and Ref amounts are scaled; plain Main amounts and
                        // concentrate weights are untouched. Example: evaporation 0.8 and DM 10
                        // give 8 for a positive factor and 12.5 for a negative one. Levels
                        // compound, so 0.8 then 0.5 turns 10 into 4.
                        if (factor < 0)
                        {
                            compositionValueMaxValues.ReferenceAmountAbsoluteDMMain /= currentFormula.EvaporationFactor;
                            compositionValueMaxValues.ReferenceVisualAmountAbsoluteDMMain /= currentFormula.EvaporationFactor;
                            compositionValueMaxValues.ReferenceAmountAbsoluteRefMain /= currentFormula.EvaporationFactor;
                            compositionValueMaxValues.ReferenceVisualAmountAbsoluteRefMain /= currentFormula.EvaporationFactor;
                        }
                        else
                        {
                            compositionValueMaxValues.ReferenceAmountAbsoluteDMMain *= currentFormula.EvaporationFactor;
                            compositionValueMaxValues.ReferenceVisualAmountAbsoluteDMMain *= currentFormula.EvaporationFactor;
                            compositionValueMaxValues.ReferenceAmountAbsoluteRefMain *= currentFormula.EvaporationFactor;
                            compositionValueMaxValues.ReferenceVisualAmountAbsoluteRefMain *= currentFormula.EvaporationFactor;
                        }
                    }
                }

                currentFormula = foundFormula;
            } while (currentFormula != null);


            currentFormula = formula;

            // Second climb, restarting at the passed formula, so each level is visited again in
            // the same bottom-up order.
            do
            {
                var applyCompositionDisplayFactor = helper.ApplyCompositionDisplayFactor(mainFormula, currentFormula);
                // factor100 only feeds the visual ingoing weight below. The display factor and
                // evaporation factor belong to the child level, not its parent.
                var factor100 = helper.ApplyFactor100(mainFormula, currentFormula, 1, true);
                var evaporationFactor = currentFormula.EvaporationFactor;

                var (foundFormula, compositionToReplace) = FindFormulaInComposition(mainFormula, currentFormula);
                if (compositionToReplace != null)
                {
                    // The value's null amounts count as 0. Example: a parent entry of 50 with a
                    // value of 10 and factor -1 becomes 40.
                    compositionToReplace.ReferenceAmountAbsoluteMain += factor * compositionValue.ReferenceAmountAbsoluteMain.GetValueOrDefault();
                    compositionToReplace.ReferenceAmountAbsoluteDMMain += factor * compositionValue.ReferenceAmountAbsoluteDMMain.GetValueOrDefault();
                    compositionToReplace.ReferenceAmountAbsoluteRefMain += factor * compositionValue.ReferenceAmountAbsoluteRefMain.GetValueOrDefault();

                    compositionToReplace.ReferenceVisualAmountAbsoluteMain += factor * compositionValue.ReferenceVisualAmountAbsoluteMain.GetValueOrDefault();
                    compositionToReplace.ReferenceVisualAmountAbsoluteDMMain += factor * compositionValue.ReferenceVisualAmountAbsoluteDMMain.GetValueOrDefault();
                    compositionToReplace.ReferenceVisualAmountAbsoluteRefMain += factor * compositionValue.ReferenceVisualAmountAbsoluteRefMain.GetValueOrDefault();

                    // foundFormula is the parent holding the entry. A concentrate parent
                    // accumulates ingoing weight, falling back to the plain absolute amount when
                    // the value has none. It then re-derives the concentrate percentages across
                    // its whole composition, with the same zero-total rule as above.
                    if (foundFormula?.IsConcentrate == true)
                    {
                        compositionToReplace.ReferenceIngoingWeightConcentrate = compositionToReplace.ReferenceIngoingWeightConcentrate.GetValueOrDefault() + factor * (compositionValue.ReferenceIngoingWeightConcentrate ?? compositionValue.ReferenceAmountAbsoluteMain ?? 0);
                        compositionToReplace.ReferenceVisualIngoingWeightConcentrate = compositionToReplace.ReferenceVisualIngoingWeightConcentrate.GetValueOrDefault() + factor * (compositionValue.ReferenceVisualIngoingWeightConcentrate ?? compositionValue.ReferenceVisualAmountAbsoluteMain ?? 0);
                        var totalRefInWeight = foundFormula.Composition.Sum(x => x.ReferenceIngoingWeightConcentrate ?? 0);
                        var totalVisualRefInWeight = foundFormula.Composition.Sum(x => x.ReferenceVisualIngoingWeightConcentrate ?? 0);
                        var concentrateFactor = helper.ApplyCompositionDisplayFactor(mainFormula, foundFormula);
                        foundFormula.Composition.ForEach(x =>
                        {
                            x.ReferencePercentConcentrate = totalRefInWeight != 0 ? x.ReferenceIngoingWeightConcentrate / totalRefInWeight : 0;
                            x.ReferenceVisualPercentConcentrate = totalVisualRefInWeight != 0 ? x.ReferenceVisualIngoingWeightConcentrate / totalVisualRefInWeight * concentrateFactor : 0;
                        });
                    }
                    else
                    {
                        // Entries in non-concentrate parents carry no concentrate data, so all
                        // four fields are cleared.
                        compositionToReplace.ReferenceIngoingWeightConcentrate = null;
                        compositionToReplace.ReferenceVisualIngoingWeightConcentrate = null;
                        compositionToReplace.ReferencePercentConcentrate = null;
                        compositionToReplace.ReferenceVisualPercentConcentrate = null;
                    }
                }

                // Totals cover the whole child composition and are read after the parent entry was
                // updated.
                var totalReferenceAmountAbsoluteMain = currentFormula.Composition.Sum(x => x.ReferenceAmountAbsoluteMain ?? 0);
                var totalReferenceAmountAbsoluteDMMain = currentFormula.Composition.Sum(x => x.ReferenceAmountAbsoluteDMMain ?? 0);
                var totalReferenceAmountAbsoluteRefMain = currentFormula.Composition.Sum(x => x.ReferenceAmountAbsoluteRefMain ?? 0);
                var totalReferenceVisualAmountAbsoluteMain = currentFormula.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteMain ?? 0);
                var totalReferenceVisualAmountAbsoluteDMMain = currentFormula.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteDMMain ?? 0);
                var totalReferenceVisualAmountAbsoluteRefMain = currentFormula.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteRefMain ?? 0);

                currentFormula.Composition.ForEach(x =>
                {
                    // Each share is the entry over its total, e.g. amounts 30 and 70 give 0.3 and
                    // 0.7. A zero total gives 0.
                    x.ReferenceAmountPercentage = totalReferenceAmountAbsoluteMain != 0 ? x.ReferenceAmountAbsoluteMain! / totalReferenceAmountAbsoluteMain : 0;
                    x.ReferenceAmountPercentageDM = totalReferenceAmountAbsoluteDMMain != 0 ? x.ReferenceAmountAbsoluteDMMain! / totalReferenceAmountAbsoluteDMMain : 0;
                    x.ReferenceAmountPercentageRef = totalReferenceAmountAbsoluteRefMain != 0 ? x.ReferenceAmountAbsoluteRefMain! / totalReferenceAmountAbsoluteRefMain : 0;

                    // The sub-recipe ingoing weight is the share times the child's evaporation
                    // factor, e.g. 0.3 × 0.9 = 0.27. Visual shares are scaled by the display
                    // factor instead.
                    x.ReferenceIngoingWeightSubRecipe = totalReferenceAmountAbsoluteMain != 0 ? x.ReferenceAmountAbsoluteMain! / totalReferenceAmountAbsoluteMain * evaporationFactor : 0;
                    x.ReferenceVisualAmountPercentage = totalReferenceVisualAmountAbsoluteMain != 0 ? x.ReferenceVisualAmountAbsoluteMain! / totalReferenceVisualAmountAbsoluteMain * applyCompositionDisplayFactor : 0;
                    x.ReferenceVisualAmountPercentageDM = totalReferenceVisualAmountAbsoluteDMMain != 0 ? x.ReferenceVisualAmountAbsoluteDMMain! / totalReferenceVisualAmountAbsoluteDMMain * applyCompositionDisplayFactor : 0;
                    x.ReferenceVisualAmountPercentageRef = totalReferenceVisualAmountAbsoluteRefMain != 0 ? x.ReferenceVisualAmountAbsoluteRefMain! / totalReferenceVisualAmountAbsoluteRefMain * applyCompositionDisplayFactor : 0;
                    // Converts the base-unit ingoing weight into the unit system and applies
                    // factor100.
                    x.ReferenceVisualIngoingWeightSubRecipe = unitConverterComposition.ConvertValueFromBaseToUnitSystem(x.ReferenceIngoingWeightSubRecipe) * factor100;
                });

                // The final pass is the formula without a containing entry. Its percentages are
                // recomputed, but nothing is added above it.
                currentFormula = foundFormula;
            } while (currentFormula != null);
        }

        // Visual percentages relative to the main formula are refreshed only on request, once all
        // values have been propagated.
        if (recalculateMain)
        {
            var totalReferenceVisualAmountAbsoluteMain = mainFormula.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteMain ?? 0);
            var totalReferenceVisualAmountAbsoluteDMMain = mainFormula.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteDMMain ?? 0);
            var totalReferenceVisualAmountAbsoluteRefMain = mainFormula.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteRefMain ?? 0);

            var list = new List<Formula>();
            list.Add(mainFormula);
            // The main formula and every included sub-formula are divided by the main formula's
            // totals. Example: a sub-formula entry of 5 with a main total of 200 gets 0.025 ×
            // factorMain.
            foreach (var includedFormula in list.Concat(mainFormula.IncludedSubFormulas))
            {
                includedFormula.Composition.ForEach(x =>
                {
                    x.ReferenceVisualAmountPercentageMain = totalReferenceVisualAmountAbsoluteMain != 0 ? x.ReferenceVisualAmountAbsoluteMain! / totalReferenceVisualAmountAbsoluteMain * factorMain : 0;
                    x.ReferenceVisualAmountPercentageDMMain = totalReferenceVisualAmountAbsoluteDMMain != 0 ? x.ReferenceVisualAmountAbsoluteDMMain! / totalReferenceVisualAmountAbsoluteDMMain * factorMain : 0;
                    x.ReferenceVisualAmountPercentageRefMain = totalReferenceVisualAmountAbsoluteRefMain != 0 ? x.ReferenceVisualAmountAbsoluteRefMain! / totalReferenceVisualAmountAbsoluteRefMain * factorMain : 0;
                });
            }
        }
    }

    /// <summary>
    /// Returns the formula whose composition lists the given formula's id and the matching entry,
    /// or two nulls when no entry matches.
    /// </summary>
    private (Formula?, CompositionValue?) FindFormulaInComposition(Formula mainFormula, Formula formula)
    {
        var formulaTypedId = formula.GetTypedId();
        // The id is taken before the parameter is reused, so the search always starts at the main
        // formula rather than at the formula being looked up.
        formula = mainFormula;

        if (formula == null)
        {
            return (null, null);
        }

        return FindFormulaInCompositionRecursive(mainFormula, formula, formulaTypedId);
    }

    /// <summary>
    /// Depth-first search: entries are checked in composition order, and recipe-base entries are
    /// descended into before moving to the next sibling. The first match wins, so a formula used in
    /// several places resolves to its earliest occurrence.
    /// </summary>
    private (Formula?, CompositionValue?) FindFormulaInCompositionRecursive(Formula mainFormula, Formula formula, NorrorelTypedId formulaTypedId)
    {
        foreach (var compositionValue in formula.Composition)
        {
            if (compositionValue.MaterialTypedId == formulaTypedId)
            {
                return (formula, compositionValue);
            }

            if (compositionValue.IsRecipeBase)
            {
                // Nested recipes are resolved through the main formula, which ties this search to
                // that formula's tree.
                var recipeBase = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                var compositionToReplace = FindFormulaInCompositionRecursive(mainFormula, recipeBase, formulaTypedId);

                // A miss in the nested recipe does not end the search; the next sibling entry is
                // checked.
                if (compositionToReplace.Item1 != null)
                {
                    return compositionToReplace;
                }
            }
        }

        return (null, null);
    }
}
