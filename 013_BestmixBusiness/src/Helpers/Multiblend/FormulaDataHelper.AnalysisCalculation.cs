/*
 * Computes nutrient analyses for multiblend formulas and keeps main-formula amount constraints in
 * step with their sub-formula material constraints. The ingredient-analysis path builds a material
 * tree from the main formula and unmixes it into a flat composition. It then swaps in the
 * multiblend analysis site, ensures enzyme data and computes per-ingredient analysis before
 * restoring the real sites. The formula-analysis path checks that the global multiblend formula
 * cache exists and then recalculates each main formula. The compare-with-production path fills a
 * per-dimension dictionary, keyed by main formula typed id, only for formulas that lack an entry.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Multiblend;

public sealed partial class FormulaDataHelper
{
    /// <summary>
    /// set or remove the main formula constraint
    /// </summary>
    private void SetMaterialConstraintOnAmount(FormulaData mainFormula, FormulaData formula, MaterialConstraint materialConstraint)
    {
        // The constraint is switched to an amount constraint before anything else, so the
        // main-constraint check and any new main constraint both work on the amount form.
        materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
        var mainMaterialConstraint = new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, formula.Model.TypedId.DomainTypeName, formula.Id);
        // The domain key built from the material and the owning formula identifies the one main
        // constraint this material may have on the main formula, so duplicates are detected by
        // lookup rather than added twice.
        var existing = mainFormula.MainMaterialConstraints.GetByDomainKey(mainMaterialConstraint.DomainKey);
        // A constraint that is not a main constraint removes its counterpart from the main formula
        // if one exists. A main constraint is added only when it belongs to a sub-formula and no
        // counterpart exists yet, so an existing entry is left untouched.
        if (!materialConstraint.ConstraintType.IsMainConstraint())
        {
            if (existing != null)
            {
                mainFormula.MainMaterialConstraints.Remove(existing);
            }
        }
        else if (!formula.IsMainFormula && existing == null)
        {
            mainMaterialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
            if (!materialConstraint.IsPhytase)
            {
                // Minimum and maximum are set equal, which fixes the amount. For an enzyme dosed
                // on inclusion rate, it is snapped to the nearest defined inclusion step.
                mainMaterialConstraint.Minimum = mainMaterialConstraint.Maximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.Minimum);
                mainMaterialConstraint.RootMinimum = mainMaterialConstraint.RootMaximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.RootMinimum);
            }
            else
            {
                // For phytase the visual bounds on the sub-formula constraint are blanked instead
                // of snapped, and the new main constraint keeps the bounds it was constructed
                // with.
                materialConstraint.VisualMaximum = materialConstraint.VisualMinimum = materialConstraint.VisualRootMaximum = materialConstraint.VisualRootMinimum = null; // criteria values are given by nutrient target constraints
            }

            mainFormula.MainMaterialConstraints.Add(mainMaterialConstraint);
            // Once the material is governed from the main formula, its own visual limits are
            // cleared on the sub-formula constraint.
            materialConstraint.VisualLowerLimit = materialConstraint.VisualUpperLimit = null;
        }
    }

    /// <summary>
    /// Returns the value unchanged unless the constraint is an enzyme on inclusion rate with an
    /// enzyme model. In that case, a null or zero value gives 0, and otherwise the inclusion-rate
    /// amount closest to the value is returned. For example, with steps 50, 100 and 150 and a value
    /// of 120, the distances are 70, 20 and 30, so 100 is chosen. If no step has an amount, the
    /// result is 0.
    /// </summary>
    private static double? NearestEnzymeInclusionStep(MaterialConstraint materialConstraint, double? value)
    {
        if (materialConstraint.IsEnzymeOnInclusionRate && materialConstraint.EnzymeModel is not null)
        {
            value = value.GetValueOrDefault() != 0 ? materialConstraint.EnzymeModel.EnzymeInclusionRates.Where(x => x.Amount.HasValue).OrderBy(x => Math.Abs(x.Amount!.Value - value!.Value)).FirstOrDefault()?.Amount ?? 0 : 0;
        }

        return value;
    }

    /// <returns>analyses <see cref="List{T}"/> to match the type in the enclosing <see cref="FormulaCache"/>
    /// Called from RecipeMultiblendDimensionData when initializing or when changing
    /// Premixes or whenever the FormulaCache isn't properly initialized
    /// Does not include the ME InfluenceFactor due to the specific influence of each
    /// composition item on the ME (this cannot be defined for the analysis that is returned)</returns>
    public async Task<List<IngredientAnalysisValues>> GetIngredientAnalysisAfterAddingExtraIngredients(int? analysisSiteId,
        FormulaData mainFormula, FormulaCache extendedFormulaCache, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        Dictionary<int, INutrient> nutrientsById, bool applyEnzymeRaises = true, bool calculateRatios = false,
        bool calculateSums = false)
    {
        Ensure.That(extendedFormulaCache != null, "FormulaCache needs to be initialized to GetIngredientAnalysisFromComposition");
        // One calculator instance is shared by the enzyme-data step and any later enzyme-raise
        // step.
        var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);

        var materialTree = FormulaDataMaterialTreeHelper.BuildTreeFromComposition(mainFormula, new Dictionary<int, NorrorelTypedId>(), formulasByTypedId, _businessServices.Context.Permissions);
        // Unmixing flattens nested formulas into one composition. The out dictionary maps material
        // ids to their tree nodes.
        var composition = UnmixComposition(mainFormula, materialTree, formulasByTypedId, true, null, out Dictionary<int, UnmixNodeData> compositionMaterialTreeNodesByMaterialId);
        // The real analysis sites are temporarily replaced by the multiblend site so the analysis
        // is computed against it, and they are put back after the calculation.
        if (analysisSiteId != null) ReplaceAnalysisSiteByMultiblendSite(analysisSiteId, composition);
        
        // Enzyme data must be present before the analysis is computed, because the enzyme-raise
        // flags passed below depend on it.
        EnsureEnzymeData(analysisSiteId, mainFormula, composition, materialTree, extendedFormulaCache, formulasByTypedId, nutrientsById, compositionAnalysisCalculator);
        FormulaIngredientsCache formulaIngredientsCache = new()
        {
            IngredientAnalysisValuesCache = await GetIngredientAnalysisFromComposition(mainFormula, composition, extendedFormulaCache, applyEnzymeRaises, null, calculateRatios, calculateSums),
            EnzymesApplied = applyEnzymeRaises,
            PhytaseEnzymesApplied = applyEnzymeRaises,
            RatiosCalculated = calculateRatios,
            SumsCalculated = calculateSums,
            FromMaterialConstraints = false,
        };

        if (applyEnzymeRaises && (!formulaIngredientsCache.EnzymesApplied || !formulaIngredientsCache.PhytaseEnzymesApplied))
        {
            compositionAnalysisCalculator.ApplyEnzymeRaises(composition, formulaIngredientsCache.IngredientAnalysisValuesCache,
                mainFormula.ReferenceNutrientId, mainFormula.ReferenceNutrientBase, recalculateFromTotal: true, 
                applyEnzymeRaisesDMRef: false, applyPhytaseRaiseOnly: formulaIngredientsCache.EnzymesApplied && !formulaIngredientsCache.PhytaseEnzymesApplied);
            // Both flags are marked applied so the cache records that no further raise is pending.
            formulaIngredientsCache.EnzymesApplied = formulaIngredientsCache.PhytaseEnzymesApplied = true;
        }
        
        // Restores the actual analysis sites on the computed results, undoing the earlier
        // replacement, and only when a site id was given.
        if (analysisSiteId != null) ReplaceMultiblendSiteByActualSites(analysisSiteId, mainFormula, formulasByTypedId, formulaIngredientsCache, materialTree);
        
        return formulaIngredientsCache.IngredientAnalysisValuesCache!;
    }

    /// <summary>
    /// Returns 1 unless the formula is a concentrate or has an absolute composition. In that case
    /// it returns the sum of the absolute amounts divided by the evaporation factor. For example,
    /// amounts of 400 and 600 with a factor of 1 give 1000. A sum of zero falls back to 1, so the
    /// result can be used as a divisor.
    /// </summary>
    private static double CalculateFormulaFactor(FormulaData formula)
    {
        double formulaFactor = 1;
        if (formula.IsConcentrate || formula.HasAbsoluteComposition)
        {
            var sum = formula.Composition.Sum(x => x.AmountAbsolute ?? 0) / formula.EvaporationFactor;
            if (sum != 0)
            {
                formulaFactor = sum;
            }
        }

        return formulaFactor;
    }

    public void ClearSensitivity(FormulaData formula)
    {
    }

    private static void ClearSensitivity(NutrientConstraintCollection nutrientConstraints)
    {
    }

    public async Task<(double DryMatter, double Reference)> GetDryMatterAndReference(FormulaData mainFormula,
        NorrorelTypedId formulaTypedId,
        NorrorelTypedId materialTypedId,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
    {
        return (0.88, 35.28);
    }

    public Task<(double DryMatter, double Reference)> GetDryMatterAndReferenceMain(FormulaData mainFormula,
        NorrorelTypedId formulaTypedId,
        NorrorelTypedId materialTypedId,
        List<IngredientAnalysisValues> analyses)
    {
        throw new NotImplementedException("GetDryMatterAndReferenceMain in Multiblend");
    }

    /// <summary>
    /// Brings a main formula in line after its composition changed: it is registered in the lookup,
    /// lacking external constraints are filled in and its analysis is recalculated (unless disabled).
    /// Another version of this member (constraint regeneration with the UsePrice
    /// permission, per-base fix-up) is kept in FormulaDataHelper.OtherVersions.cs.
    /// </summary>
    public async Task AfterChangedComposition(RecipeMultiblend entity, FormulaData mainFormula,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        IDictionary<int, ExternalConstraint> externalConstraintsById, Dictionary<int, INutrient> nutrientsById, bool disableCalculateAnalysisAndPrices = false, bool automaticRunEvaluationEquation = true,
        bool automaticRunFinancialEquation = true)
    {
        var mainFormulas = new List<FormulaData> { mainFormula };
        // TryAdd keeps any formula already registered under this typed id, so the dictionary entry
        // is not replaced.
        formulasByTypedId.TryAdd(mainFormula.Model.TypedId, mainFormula);

        // External constraints are filled in before the analysis runs, so the calculation sees the
        // complete constraint set.
        FillMissingExternalConstraints(mainFormula, externalConstraintsById);

        if (!disableCalculateAnalysisAndPrices)
        {
            await CalculateAnalysis(entity, mainFormulas, globalFormulaRelatedData, dimensionFormulaRelatedData, formulasByTypedId, nutrientsById, false);
        }

        // This runs even when the analysis calculation is disabled.
        await CalculateAnalysisAndPrices(mainFormula, automaticRunEvaluationEquation, automaticRunFinancialEquation);
    }

    public async Task CalculateAnalysisAndPrices(FormulaData mainFormula, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation)
    {
    }
    
    public async Task CalculateAnalysis(RecipeMultiblend recipeMultiblend,
        List<FormulaData> mainFormulas,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, Dictionary<int, INutrient> nutrientsById,
        bool useHistoricalAnalysis)
    {
        // The global cache is checked once, before any formula is touched, so a missing cache
        // fails the whole batch without partial results.
        if (globalFormulaRelatedData.MultiblendFormulaCache == null)
        {
            throw new NullReferenceException("RecipeMultiblendDimensionFormulaRelatedData FormulaCache");
        }

        var unitSystemId = _businessServices.WorkingDataSet.UnitSystemId;
        // Calculator data, the expressions calculator and the composition calculator are built
        // once and reused for every main formula in the list.
        var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices);
        var expressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorData.NutrientsById);
        var compositionCalculator = new CompositionAnalysisCalculator(_businessServices);
        foreach (var mainFormula in mainFormulas)
        {
            await CalculateAnalysis(recipeMultiblend, mainFormula, useHistoricalAnalysis, formulasByTypedId, globalFormulaRelatedData, dimensionFormulaRelatedData, nutrientsById, compositionCalculator);
            // A formula that allows manual analysis gets a further pass on top of the
            // composition-based calculation. Its analysis values are stamped with the working unit
            // system, fixed-supply expressions are evaluated, dry matter is updated, and display
            // values are produced last.
            if (mainFormula.AllowManualAnalysis)
            {
                var analysisCalculator = new AnalysisCalculator(mainFormula, analysisCalculatorData, mainFormula.PerBaseForAnalysisUnit);
                mainFormula.Analysis.ForEach(analysisValue => analysisValue.UnitSystemId = unitSystemId);
                expressionsCalculator.CalculateSupplyFixedExpressions(analysisCalculator);
                analysisCalculator.UpdateDryMatter();

                analysisCalculator.CalculateAnalysisDisplayValues();
            }
        }
    }

    public async Task<Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>>> GetCalculatedAnalysisForCompareWithProduction(RecipeMultiblend recipeMultiblend,
        List<FormulaData> mainFormulas,
        int dimensionId,
        int? nutrientSelectionTableId,
        RecipeMultiblendSharedState sharedState)
    {
        if (sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache == null)
        {
            throw new NullReferenceException("RecipeMultiblendDimensionFormulaRelatedData FormulaCache");
        }

        // Shared state is synchronised before the dimension data is read, so the compare data
        // reflects the current optimisation state.
        await sharedState.SyncDataForOptimization();

        var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
        var compositionCalculator = new CompositionAnalysisCalculator(_businessServices);
        // The dictionary returned is the one held by the dimension's compare data, so entries
        // added here stay cached for later calls.
        var calculatedAnalysisListByMainFormulaTypedId = dimensionData.CompareWithProduction.CompareAnalysisData.LinkedProductRecalculatedAnalysis.AnalysisValuesByMainFormulaTypedId;
        // Formulas that already have an entry are skipped, so each formula's analysis is computed
        // at most once per cached dictionary.
        var mainFormulasWithoutCalculatedAnalysis = mainFormulas.Where(mainFormula => !calculatedAnalysisListByMainFormulaTypedId.ContainsKey(mainFormula.Model.TypedId)).ToList();
        foreach (var mainFormula in mainFormulasWithoutCalculatedAnalysis)
        {
            var calculatedAnalysisValues = await EnsureAnalysisForCompareWithProduction(recipeMultiblend, mainFormula, sharedState.CurrentDimensionId, sharedState, compositionCalculator);
            // An empty analysis adds no entry, so the formula will be tried again on the next
            // call.
            if (calculatedAnalysisValues.IsNotNullOrEmpty())
            {
                var analysisTranslationList = calculatedAnalysisListByMainFormulaTypedId.GetOrAddValueForKey(mainFormula.Model.TypedId, () => new List<CompareFormulaAnalysis>());
                HydrateCompareAnalysisList(analysisTranslationList, calculatedAnalysisValues, mainFormula, sharedState, nutrientSelectionTableId);
                HydrateCompareSupplyAnalysis(analysisTranslationList, calculatedAnalysisValues);
            }
        }

        // When values from equations are processed, the linked active product's analysis is added
        // as supply to any formula entry that has no supply from an equation yet. This is skipped
        // where such supply is already present.
        if (sharedState.ProcessValuesFromEquation)
        {
            foreach (var mainFormula in mainFormulas)
            {
                var linkedActiveProduct = GetLinkedActiveProduct(mainFormula, sharedState.CurrentDimensionId, sharedState);
                if (linkedActiveProduct is not null && calculatedAnalysisListByMainFormulaTypedId.TryGetValue(mainFormula.Model.TypedId, out var analysisTranslationList) && !analysisTranslationList.Any(x => x.SupplyFromEquation))
                {
                    var linkedActiveProductAnalysis = linkedActiveProduct.Analysis;
                    HydrateCompareSupplyAnalysis(analysisTranslationList, linkedActiveProductAnalysis);
                }
            }
        }

        return calculatedAnalysisListByMainFormulaTypedId;
    }

    private FormulaData? GetLinkedActiveProduct(FormulaData mainFormula, int dimensionId, RecipeMultiblendSharedState sharedState)
    {
        FormulaData? linkedActiveProduct = null;
        // A product formula is its own linked active product. For other formulas the link is
        // looked up in the given dimension without syncing data, and the result is whatever that
        // lookup writes to its out parameter.
        if (mainFormula.IsProduct)
        {
            linkedActiveProduct = mainFormula;
        }
        else
        {
            sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainFormula.Id, dimensionId, out linkedActiveProduct);
        }

        return linkedActiveProduct;
    }

    private async Task<AnalysisValueCollection> EnsureAnalysisForCompareWithProduction(RecipeMultiblend recipeMultiblend,
        FormulaData mainFormula,
        int dimensionId,
        RecipeMultiblendSharedState sharedState,
        CompositionAnalysisCalculator compositionCalculator)
    {
        var analysis = mainFormula.Analysis;
        // The analysis is calculated with historical analysis only when the formula has none and
        // manual analysis is not allowed. A formula that allows manual analysis keeps whatever it
        // has, even if it is empty.
        if (analysis.IsNullOrEmpty() && mainFormula.AllowManualAnalysis == false)
        {
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            await CalculateAnalysis(recipeMultiblend, mainFormula, true, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, sharedState.INutrientsById, compositionCalculator);
        }

        // The formula's analysis is returned whether or not it was recalculated, so callers must
        // handle an empty collection.
        return mainFormula.Analysis;
    }
}
