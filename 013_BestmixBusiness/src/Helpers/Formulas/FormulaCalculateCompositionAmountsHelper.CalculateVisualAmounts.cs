/*
 * Sums and propagates the visual amount fields of a formula's composition. The two
 * UpdateVisualAmountPercentageMainValues overloads work on a flattened composition tree: one
 * recomputes a sub-formula entry from its children, and the other passes that change up to each
 * ancestor entry below the main formula. The total methods sum one amount field over the slice of
 * the composition that GetComposition picks for an analysis set. The async entry points build the
 * unit converters and a lookup of the main formula's main material constraints once, then run the
 * per-formula calculation. The external-sum path rescales composition percentages against the
 * external constraint whose id is in _referenceExternalConstraintId.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Business.Calculation;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Newtonsoft.Json;
using Bestmix.Domain;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculateCompositionAmountsHelper
{
    /// <summary>
    /// Adds delta to the VisualAmountPercentageMain of the entry for formulaTypedId and of each
    /// ancestor entry, following ParentFormulaTypedId upward. It returns the topmost entry it
    /// changed, or null when nothing changed.
    /// </summary>
    public FlattenedCompositionValue UpdateVisualAmountPercentageMainValues(
        Formula mainFormula,
        NorrorelTypedId formulaTypedId,
        List<FlattenedCompositionValue> flattenedComposition,
        double? delta)
    {
        FlattenedCompositionValue? parentComposition = null;
        // The walk stops on reaching the main formula's id, so the main formula itself never gets
        // the delta. It also stops when no flattened entry has the current id as its material.
        while (formulaTypedId != mainFormula.GetTypedId())
        {
            var fcv = flattenedComposition.FirstOrDefault(x => x.CompositionValue.MaterialTypedId == formulaTypedId);
            if (fcv is null)
            {
                break;
            }

            var compositionValue = fcv.CompositionValue;
            // Nullable arithmetic applies here: a null delta or a null current value leaves the
            // field null rather than zero.
            compositionValue.VisualAmountPercentageMain = compositionValue.VisualAmountPercentageMain + delta;
            formulaTypedId = fcv.ParentFormulaTypedId;
            parentComposition = fcv;
        }

        return parentComposition;
    }

    /// <summary>
    /// Sets the entry for formulaTypedId to the sum of its children's VisualAmountPercentageMain,
    /// then shifts every ancestor by the same change. For example, children of 20 and 15 under an
    /// entry of 30 give a delta of 5, so the entry becomes 35 and a grandparent at 60 becomes 65.
    /// </summary>
    public FlattenedCompositionValue UpdateVisualAmountPercentageMainValues(
        Formula mainFormula,
        NorrorelTypedId formulaTypedId,
        List<FlattenedCompositionValue> flattenedComposition)
    {
        // A null list or an id with no entry returns null without changing anything.
        FlattenedCompositionValue parentComposition = flattenedComposition?.FirstOrDefault(x => x.CompositionValue.MaterialTypedId == formulaTypedId);
        if (parentComposition is not null)
        {
            // The seed is null. The first child's value is taken as-is, and later children are
            // added with null counted as zero. If there are no children, or every child value is
            // null, GetValueOrDefault turns the sum into 0.
            var sumOfSiblings = flattenedComposition.Where(x => x.ParentFormulaTypedId == formulaTypedId).Aggregate<FlattenedCompositionValue, double?>(null, // Initial value
                (sum, t) =>
                {
                    var vap = t.CompositionValue.VisualAmountPercentageMain;
                    if (sum != null)
                    {
                        return sum + vap.GetValueOrDefault();
                    }
                    return vap;
                }).GetValueOrDefault();

            var delta = sumOfSiblings - parentComposition.CompositionValue.VisualAmountPercentageMain.GetValueOrDefault();

            // The first step of the walk updates this same entry, because its material id is
            // formulaTypedId. When formulaTypedId is the main formula's id, the walk changes
            // nothing and the entry found here is returned.
            parentComposition = UpdateVisualAmountPercentageMainValues(mainFormula, formulaTypedId, flattenedComposition, delta) ?? parentComposition;
        }

        return parentComposition;
    }

    /// <summary>
    /// For the main formula with a TotalWeight, under no analysis set or Total, the stored weight
    /// is the total. In every other case the total is the sum of AmountAbsolute over the selected
    /// composition, with nulls counted as zero.
    /// </summary>
    public double CalculateAmountAbsoluteTotal(Formula mainFormula, Formula formula, BestmixAnalysisSet analysisSet = null)
    {
        double result = 0;
        if (formula == mainFormula && formula.TotalWeight.HasValue && (analysisSet is null || analysisSet == BestmixAnalysisSet.Total))
        {
            result = formula.TotalWeight.Value;
        }
        else
        {
            foreach (var compositionValue in GetComposition(formula, analysisSet))
            {
                result += compositionValue.AmountAbsolute ?? 0.0;
            }
        }
        return result;
    }

    /// <summary>
    /// Basis keeps only non-concentrate items and Concentrate keeps only concentrate items. Any
    /// other value, including null and Total, returns the whole composition. The Where filters are
    /// deferred, so they run when the result is enumerated.
    /// </summary>
    public IEnumerable<CompositionValue> GetComposition(Formula formula, BestmixAnalysisSet analysisSet)
    {
        IEnumerable<CompositionValue> composition = formula.Composition;
        if (analysisSet == BestmixAnalysisSet.Basis)
        {
            composition = composition.Where(x => !x.IsConcentrate);
        }
        else if (analysisSet == BestmixAnalysisSet.Concentrate)
        {
            composition = composition.Where(x => x.IsConcentrate);
        }
        return composition;
    }

    /// <summary>
    /// Sums VisualAmountPercentage over the selected composition, counting nulls as zero. An empty
    /// selection gives 0.
    /// </summary>
    public double CalculateVisualAmountPercentageTotal(Formula formula, BestmixAnalysisSet analysisSet = null)
    {
        double result = 0;
        foreach (var compositionValue in GetComposition(formula, analysisSet))
        {
            result += compositionValue.VisualAmountPercentage ?? 0.0;
        }
        return result;
    }

    /// <summary>
    /// Same summation over VisualAmountAbsoluteMain.
    /// </summary>
    public double CalculateVisualAmountAbsoluteTotal(Formula formula, BestmixAnalysisSet analysisSet = null)
    {
        double result = 0;
        foreach (var compositionValue in GetComposition(formula, analysisSet))
        {
            result += compositionValue.VisualAmountAbsoluteMain ?? 0.0;
        }
        return result;
    }

    /// <summary>
    /// Same summation over VisualAmountAbsoluteDMMain.
    /// </summary>
    public double CalculateVisualAmountAbsoluteDMTotal(Formula formula, BestmixAnalysisSet analysisSet = null)
    {
        double result = 0;
        foreach (var compositionValue in GetComposition(formula, analysisSet))
        {
            result += compositionValue.VisualAmountAbsoluteDMMain ?? 0.0;
        }
        return result;
    }

    public async Task CalculateVisualAmountsFormulaAndSubRecipes(Formula mainFormula)
    {
        // The main formula's RecalculateTotalTo100Percent flag is used as the recalculation
        // switch.
        await CalculateVisualAmountsFormulaAndSubRecipes(mainFormula, mainFormula.RecalculateTotalTo100Percent);
    }

    public async Task CalculateVisualAmountsFormulaAndSubRecipes(Formula mainFormula, bool recalculateTotal)
    {
        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
        // ToDictionary throws if two main material constraints share a DomainKey.
        var mainMaterialConstraintsDic = mainFormula.MainMaterialConstraints.ToDictionary(x => x.DomainKey);
        // The main formula is processed first, then each directly included sub-formula. All of
        // them share the converters and the constraint lookup built above.
        foreach (var formula in new List<Formula> { mainFormula }.Concat(mainFormula.IncludedSubFormulas))
        {
            CalculateVisualAmountsFormula(mainFormula, formula, mainMaterialConstraintsDic, unitConverterComposition, unitConverterNutrient, recalculateTotal);
        }
    }

    /// <summary>
    /// Recalculates one formula against the main formula's constraints, using the main formula's
    /// recalculation flag.
    /// </summary>
    public async Task CalculateVisualAmountsFormula(Formula mainFormula, Formula formula)
    {
        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
        var mainMaterialConstraintsDic = mainFormula.MainMaterialConstraints.ToDictionary(x => x.DomainKey);
        CalculateVisualAmountsFormula(mainFormula, formula, mainMaterialConstraintsDic, unitConverterComposition, unitConverterNutrient);
    }

    public async Task CalculateVisualAmountsExternalSumFormula(Formula mainFormula, FormulaCache formulaCache = null)
    {
        // Nothing happens unless a reference external constraint id is set.
        if (_referenceExternalConstraintId.HasValue)
        {
            if (formulaCache is null)
            {
                formulaCache = mainFormula.FormulaRelatedData.FormulaCache;
            }
            if (formulaCache is null)
            {
                // A cache must come either from the argument or from the main formula's related
                // data.
                throw new Exception("formulaCache is null!!");
            }
            var formulaCalculateExternalConstraintValuesHelper = new FormulaCalculateExternalConstraintValuesHelper(_businessServices);
            await CalculateVisualAmountsExternalSumFormula(mainFormula, mainFormula, formulaCalculateExternalConstraintValuesHelper);

            if (mainFormula.IncludedSubFormulas.Any())
            {
                var formulaHash = new HashSet<int>();
                // Depth-first over included sub-formulas, with children handled before their
                // parent. The id set skips a formula reached a second time, so shared or cyclic
                // inclusions are processed once. The main formula is entered first, so it is
                // calculated again after its sub-formulas.
                async Task CalculateSubFormulasRecursive(Formula formula)
                {
                    if (formulaHash.Add(formula.Id))
                    {
                        foreach (var item in formula.IncludedSubFormulas)
                        {
                            await CalculateSubFormulasRecursive(item);
                        }
                        await CalculateVisualAmountsExternalSumFormula(mainFormula, formula, formulaCalculateExternalConstraintValuesHelper);
                    }
                }

                await CalculateSubFormulasRecursive(mainFormula);
                if (formulaHash.Any())
                {
                    // After the sub-formulas are rescaled, the main formula's visual amounts are
                    // recalculated from the cache.
                    await CalculateVisualAmountsMain(mainFormula, formulaCache, true);
                }
            }
        }
    }

    private async Task CalculateVisualAmountsExternalSumFormula(Formula mainFormula, Formula formula, FormulaCalculateExternalConstraintValuesHelper formulaCalculateExternalConstraintValuesHelper)
    {
        // External constraint values are computed first because the reference constraint's
        // VisualAmountPercentage read below comes from them.
        await formulaCalculateExternalConstraintValuesHelper.Calculate(mainFormula, formula);
        var ec = formula.ExternalMaterialConstraints.FirstOrDefault(x => x.Id == _referenceExternalConstraintId.Value);
        if (ec is not null)
        {
            var vapSum = ec.VisualAmountPercentage;
            foreach (var item in formula.Composition)
            {
                // Each item is expressed as a share of the constraint's percentage. For example,
                // an item at 12 under a constraint at 40 becomes 30. A null on either side gives
                // null.
                item.VisualAmountPercentageExternalSum = item.VisualAmountPercentage / vapSum * 100;
            }
        }
    }

    private void CalculateVisualAmountsFormula(Formula mainFormula, Formula formula, Dictionary<string, MainMaterialConstraint> mainMaterialConstraintsDic, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
    {
        CalculateVisualAmountsFormula(mainFormula, formula, mainMaterialConstraintsDic, unitConverterComposition, unitConverterNutrient, mainFormula.RecalculateTotalTo100Percent);
    }

    /// <summary>
    /// Absolute and percentage amounts are calculated first, then the visual constraints, using the
    /// same converters.
    /// </summary>
    private void CalculateVisualAmountsFormula(Formula mainFormula, Formula formula, Dictionary<string, MainMaterialConstraint> mainMaterialConstraintsDic, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient, bool recalculateTotal)
    {
        CalculateVisualAmountsFormulaAbsolutePercentage(mainFormula, formula, recalculateTotal, unitConverterComposition);
        CalculateVisualConstraints(mainFormula, formula, mainMaterialConstraintsDic, unitConverterComposition, unitConverterNutrient);
    }
}
