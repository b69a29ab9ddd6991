/*
 * Adds one formula's part to a shared multiblend solver model, including formulas stated in
 * absolute amounts, which are solved as if they were percentual. BuildSubModel marks unusable
 * materials, then checks whether an absolute formula can be converted. It flips the formula's
 * flags, lets the Optimizer build the columns, and restores the flags. It then commits the
 * sub-model and, under locks, records ingredient data and used materials in shared collections.
 * ConvertAbsoluteFormulaToPercentual must run only after CheckAbsoluteConvertableToPercentual
 * passes, and RestoreAbsoluteFormula must receive the tuple that conversion returned. After
 * solving, ConvertSolution2Absolute rescales the absolute composition so the formula's absolute
 * external constraint minimum is reached.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Returns null on success, or the error token that was also enqueued in formulaErrors, in
    /// which case nothing is committed to the model.
    /// </summary>
    private TokenWithParameters BuildSubModel(
        SolverModel model,
        Optimizer optimizer,
        int? mappedDimensionId,
        int? ingredientPricelistId,
        bool setPrice,
        double objectiveFactor,
        double part,
        double percentageAboveFixProductionMinima,
        double percentageBelowFixProductionMinima,
        int fixedCompositionScaleFactor,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        MultiblendFormula mainFormula,
        bool applyIntegerConstraintsDuringOptimization,
        bool applyMaterialMinMaxRestrictions,
        int? excludedLimitTypeId,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas = null,
        //global data for this optimization task
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCacheByCustomerSiteAndPriceListId = null,
        HashSet<MultiblendOptimizerGlobalUsedMaterial> globalUsedIngredients = null,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId = null,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId = null,
        Dictionary<int, Dictionary<int, List<Contract>>> contractsBySiteIdAndIngredientId = null,
        HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes = null,
        ConcurrentBag<SolverColumnsForFormula> allSolverColumnsForIncludedRecipesThatOccurMultipleTimes = null,
        ConcurrentDictionary<SolverVariable, (int? SubFormulaId, int SiteId, int IngredientPricelistId, double InitialPrice, double InitialCost)> overlayPrices = null,
        ConcurrentQueue<FormulaMessageRow> formulaErrors = null,
        ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData> restartLocalMaterialDatas = null,
        ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData> restartLocalMaterialSwingDatas = null,
        ConcurrentDictionary<RestartLocalConsolidatedMaterialKey, RestartLocalConsolidatedMaterialData> restartLocalConsolidatedMaterialDatas = null,
        ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalNutrientData> restartLocalNutrientDatas = null,
        ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalSwingData> restartLocalNutrientSwingDatas = null,
        ConcurrentQueue<FormulaMessageRow> formulaWarnings = null)
    {
        // Columns and rows built below go into this sub-model, scaled by objectiveFactor, and
        // reach the shared model only through CommitSubModel.
        var subModel = new SolverSubModel(model, objectiveFactor);

        // Stays null when the conversion check fails; that path sets Error and returns before the
        // list is read.
        List<SolverColumn> columnsPerFormula = null;

        // When contracts are supplied, the main formula's site must be a key, since the dictionary
        // indexer throws on a missing key.
        var contractsByIngredientId = contractsBySiteIdAndIngredientId == null
            ? null
            : contractsBySiteIdAndIngredientId[mainFormula.FormulaData.SiteId];

        // The main formula uses stock and contract data, while the included sub-formulas below are
        // checked only against notAvailableMaterials.
        SetDoNotUseMaterials(
            mappedDimensionId,
            mainFormula.FormulaData,
            notAvailableMaterials,
            stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
            contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId,
            contractsByIngredientId);

        foreach (var includedFormula in mainFormula.FormulaData.IncludedSubFormulas)
        {
            SetDoNotUseMaterials(
                mappedDimensionId,
                includedFormula,
                notAvailableMaterials,
                null,
                null,
                null);
        }

        // An absolute formula that cannot be turned into a percentual one gets no columns at all.
        if (!CheckAbsoluteConvertableToPercentual(mainFormula.FormulaData))
        {
            subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_AbsoluteFormulaUntreatableMB);
        }
        else
        {
            // The band is inclusive at both ends: with part 0.5, above 0.4 and below 0.6, the
            // binaries are kept, while part 0.7 leaves the flag unset.
            if (part >= percentageAboveFixProductionMinima && part <= percentageBelowFixProductionMinima)
            {
                subModel.KeepProductionMinimaBinaries = true;
            }

            var ingredientAnalysisValuesCache = dimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId
                .GetValueForKey(mainFormula.FormulaData.Model.TypedId)
                .IngredientAnalysisValuesCache;

            // The override is written to the main formula and every included sub-formula, even
            // when ingredientPricelistId is null.
            new List<FormulaData>() { mainFormula.FormulaData }.Concat(mainFormula.FormulaData.IncludedSubFormulas)
                .ForEach(x => x.OverrideIngredientPricelistId = ingredientPricelistId);

            // This changes formulaData.Model in place, so the restore call after the build must
            // see the returned tuple.
            var originalData = ConvertAbsoluteFormulaToPercentual(mainFormula.FormulaData);

            // The swing setting combines the recipe-level setting with the formula's own
            // SwingUseConstraints, and a null result is treated as false.
            columnsPerFormula = optimizer.BuildSubModel(
                model,
                subModel,
                mappedDimensionId,
                mainFormula.FormulaData,
                false,
                false,
                setPrice,
                pricesCacheByCustomerSiteAndPriceListId,
                ingredientAnalysisValuesCache,
                0,
                BestmixApplySwingConstraintsSetting.ApplySwingConstraintsToFormula(_recipeMultiblend.ApplySwingConstraintsSettingName, mainFormula.FormulaData.SwingUseConstraints)
                    .GetValueOrDefault(),
                fixedCompositionScaleFactor,
                applyIntegerConstraintsDuringOptimization,
                true,
                applyMaterialMinMaxRestrictions,
                excludedLimitTypeId,
                true,
                false,
                optimizableRecipesThatOccurMultipleTimes,
                allSolverColumnsForIncludedRecipesThatOccurMultipleTimes,
                overlayPrices,
                null,
                null,
                restartLocalMaterialDatas,
                restartLocalMaterialSwingDatas,
                restartLocalConsolidatedMaterialDatas,
                restartLocalNutrientDatas,
                restartLocalNutrientSwingDatas,
                dimensionFormulaRelatedData.SwingDeviationsByRecipeId
                    .GetValueForKey(mainFormula.FormulaProjectFormula.Id),
                null,
                formulaWarnings,
                null,
                contractsByIngredientId);

            // Only undoes anything when the formula started as absolute, so the formula's absolute
            // state is restored after its columns are built.
            RestoreAbsoluteFormula(mainFormula.FormulaData, originalData);
        }

        // The error can come from the conversion check or from the Optimizer's build, and in both
        // cases the sub-model is dropped without a commit.
        if (subModel.Error != null)
        {
            formulaErrors.Enqueue(new FormulaMessageRow(mainFormula.FormulaProjectFormula.FormulaTypedId, subModel.Error));
            return subModel.Error;
        }

        model.CommitSubModel(subModel);

        if (formulaIngredientDatas != null)
        {
            // The list is shared by concurrent callers, so it is locked while every column of this
            // formula is added.
            lock (formulaIngredientDatas)
            {
                Func<SolverColumn, double> solverVariableConsumptionFunc;

                // Each column's consumption is the forecast times an inverse evaporation factor.
                // Percentual formulas, or the global evaporation setting, take the factor from
                // lower levels, while other absolute formulas use the direct factor.
                if (mainFormula.FormulaData.IsPercentual || EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation)
                {
                    solverVariableConsumptionFunc = solverColumn => mainFormula.Forecast * optimizer.ResolveInvEvaporationFactorLowerLevels(solverColumn, mainFormula.FormulaData, null, null);
                }
                else
                {
                    solverVariableConsumptionFunc = solverColumn => mainFormula.Forecast * optimizer.ResolveInvEvaporationFactor(solverColumn, mainFormula.FormulaData, null);
                }

                // Slack columns carry no ingredient, so they are left out.
                foreach (var solverColumn in columnsPerFormula.Where(x => !x.IsSlack))
                {
                    formulaIngredientDatas.Add(new MultiblendFormulaIngredientData(solverColumn, mainFormula.FormulaData.SiteId, mainFormula.Forecast, solverVariableConsumptionFunc(solverColumn)));
                }
            }
        }

        var siteId = mainFormula.FormulaData.SiteId;

        if (globalUsedIngredients != null)
        {
            // Each material goes in twice: once for this site and once under -1, and the set
            // removes repeats across formulas.
            lock (globalUsedIngredients)
            {
                mainFormula.FormulaData.MaterialConstraints.ForEach(x =>
                {
                    globalUsedIngredients.Add(new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, siteId));
                    globalUsedIngredients.Add(new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, -1));
                });
            }
        }

        // Always null at this point, since the error case returned earlier.
        return subModel.Error;
    }
    /// <summary>
    /// Percentual formulas always pass. An absolute formula passes only when it optimizes minimum
    /// price per reference nutrient and has a reference nutrient set. It must not use either
    /// EvaporationTill method. It must have no restricted absolute-type limits on its material,
    /// main, consolidated, internal or nutrient constraints. It needs exactly one restricted
    /// absolute-type external constraint, which must be IsAbsolute, and exactly one IsAbsolute
    /// external constraint with a positive actual minimum.
    /// </summary>
    private bool CheckAbsoluteConvertableToPercentual(FormulaData formulaData)
    {
        if (!formulaData.IsPercentual)
        {
            if (!formulaData.OptimizeMinPricePerRefNutr)
            {
                return false;
            }

            if (!formulaData.ReferenceNutrientId.HasValue)
            {
                return false;
            }

            if (formulaData.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name
                || formulaData.EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name)
            {
                return false;
            }

            if (formulaData.MaterialConstraints.Any(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.ConstraintType.IsAbsoluteConstraint()))
            {
                return false;
            }

            if (formulaData.MainMaterialConstraints.Any(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.ConstraintType.IsAbsoluteConstraint()))
            {
                return false;
            }

            // Consolidated constraints are tested with the extra false argument, unlike the other
            // groups.
            if (formulaData.ConsolidatedMaterialConstraints.Any(x => _hasMinMaxLowerUpperLimit.HasRestriction(x, false) && x.ConstraintType.IsAbsoluteConstraint()))
            {
                return false;
            }

            if (formulaData.InternalMaterialConstraints.Any(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.ConstraintType.IsAbsoluteConstraint()))
            {
                return false;
            }

            if (formulaData.NutrientConstraints.Any(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.ConstraintType.IsAbsoluteConstraint()))
            {
                return false;
            }

            if (formulaData.ExternalMaterialConstraints.Any(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.ConstraintType.IsAbsoluteConstraint() && !x.IsAbsolute))
            {
                return false;
            }

            // For example, two restricted absolute-type external constraints fail here even though
            // both are IsAbsolute.
            if (formulaData.ExternalMaterialConstraints.Count(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.ConstraintType.IsAbsoluteConstraint()) != 1)
            {
                return false;
            }

            // This minimum is what ConvertSolution2Absolute later scales the composition to.
            if (formulaData.ExternalMaterialConstraints.Count(x => x.IsAbsolute && _hasMinMaxLowerUpperLimitLocal.ActualMinimum(x).GetValueOrDefault() > 0) != 1)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Captures the three values RestoreAbsoluteFormula needs before changing anything, and returns
    /// them unchanged for percentual formulas so the restore becomes a no-op.
    /// </summary>
    private (bool IsPercentual, bool AbsoluteComposition, string EvaporationMethod) ConvertAbsoluteFormulaToPercentual(FormulaData formulaData)
    {
        var originalIsPercentual = formulaData.IsPercentual;
        var originalAbsoluteComposition = formulaData.Model.HasAbsoluteComposition;
        var originalEvaporationMethod = formulaData.Model.EvaporationMethodName;

        if (!originalIsPercentual)
        {
            formulaData.Model.IsPercentual = true;
            formulaData.Model.HasAbsoluteComposition = false;

            // Plain Evaporation becomes MainRecipeEvaporationAndEvaporation while solving as
            // percentual; the EvaporationTill methods never get here, since the check rejects
            // them.
            if (formulaData.Model.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name)
            {
                formulaData.Model.EvaporationMethodName = BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporation.Name;
            }

            // The passed check ensures at least one restricted IsAbsolute external constraint
            // exists, so First finds a match.
            formulaData.ExternalMaterialConstraints.First(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.IsAbsolute).UseOverride = false;
        }

        return (originalIsPercentual, originalAbsoluteComposition, originalEvaporationMethod);
    }

    /// <summary>
    /// Resets UseOverride to null on every external constraint that has one, not just the one the
    /// conversion set to false.
    /// </summary>
    private static void RestoreAbsoluteFormula(FormulaData formulaData, (bool IsPercentual, bool AbsoluteComposition, string EvaporationMethod) originalData)
    {
        if (!originalData.IsPercentual)
        {
            formulaData.Model.IsPercentual = originalData.IsPercentual;
            formulaData.Model.HasAbsoluteComposition = originalData.AbsoluteComposition;
            formulaData.Model.EvaporationMethodName = originalData.EvaporationMethod;

            formulaData.ExternalMaterialConstraints
                .Where(x => x.UseOverride != null)
                .ForEach(x => x.UseOverride = null);
        }
    }

    /// <summary>
    /// Returns false only when an absolute formula's optimal solution gives a zero weighted total.
    /// Percentual formulas, useSolution false, a null solution or a non-optimal status leave the
    /// composition untouched and return true.
    /// </summary>
    private bool ConvertSolution2Absolute(
        SolverModel model,
        int? mappedDimensionId,
        FormulaData formulaData,
        bool useSolution,
        SolverSolution solverSolution,
        IDictionary<int, ExternalConstraint> externalConstraintsById,
        NorrorelTypedId mainEntityTypedId,
        ConcurrentQueue<FormulaMessageRow> formulaErrors)
    {
        var success = true;

        if (!formulaData.IsPercentual)
        {
            if (useSolution)
            {
                if (solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
                {
                    var total = 0.0;

                    // This is the same constraint the conversion marked, and the check made sure
                    // it has a positive minimum.
                    var externalConstraint = formulaData.ExternalMaterialConstraints.First(x => _hasMinMaxLowerUpperLimit.HasRestriction(x) && x.IsAbsolute);
                    // Only ingredient numerator terms count, keyed by material constraint id, so
                    // each column can look up its weight in that constraint.
                    var factorsByMaterialConstraintId = externalConstraintsById[externalConstraint.Id].Constraints.NumeratorConstraints
                        .Where(y => y.IsIngredient)
                        .ToDictionary(y => y.Id, y => y.Factor);

                    // The filter keeps non-slack columns of this main entity only, leaving out
                    // columns of other formulas.
                    foreach (var solverColumn in model.ColumnsForMainEntity(mappedDimensionId, mainEntityTypedId).Where(z => !z.IsSlack && z.MainEntityTypedId == mainEntityTypedId))
                    {
                        var factor = factorsByMaterialConstraintId.GetValueForKey(solverColumn.MaterialConstraint.Id);

                        // Columns whose factor is zero cannot change the total, so their values
                        // are not read.
                        if (factor != 0)
                        {
                            var variableValue = solverSolution.VariableValue(solverColumn.SolverVariable);

                            total += factor * variableValue;
                        }
                    }

                    // The total becomes the scale factor: with minimum 1000 and a weighted total
                    // of 0.5, the factor is 2000, and an ingredient amount of 0.3 becomes 600.
                    if (total != 0)
                    {
                        total = externalConstraint.Minimum.GetValueOrDefault() / total;
                    }
                    else
                    {
                        total = 0;
                    }

                    // With a zero factor every absolute amount becomes 0, which the error below
                    // reports.
                    formulaData.Composition.ForEach(x => x.AmountAbsolute = x.AmountAbsolute * total);

                    if (total == 0)
                    {
                        success = false;

                        formulaErrors.Enqueue(new FormulaMessageRow(formulaData.GetTypedId(), new TokenWithParameters(BestmixToken.ErrMsg_AbsoluteFormulaInfeasible)));
                    }
                }
            }
        }

        return success;
    }
}
