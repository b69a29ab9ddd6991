/*
 * Writes a solved multiblend model back onto its formulas and adds up per-material, per-site
 * minimum and maximum totals for display. SolutionSubModels runs SolutionSubModel for each
 * formula, either in parallel or one after another. SolutionSubModel reads material amounts from
 * the solution, converts them, recalculates composition amounts, prepares sensitivity data and
 * records the optimization status. After each formula, CalculateSumExtremaByMaterialForFormula
 * adds that formula's forecast-scaled bounds into a shared concurrent dictionary that starts from
 * the fixed-amount materials. SetVisualSumExtrema then copies those totals, converted out of base
 * units, onto the dimension's market or material constraints.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Runs the per-formula solution step and then the extrema step for every formula, and only
    /// then publishes the totals. Every formula must have added its bounds before
    /// SetVisualSumExtrema reads the dictionary.
    /// </summary>
    private async Task SolutionSubModels(Optimizer optimizer, SolverModel model, int? mappedDimensionId,
        List<MultiblendFormula> formulas,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, SolverSolution solverSolution,
        bool inParallel, IDictionary<int, ExternalConstraint> externalConstraintsById,
        HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes, bool calculateAmounts, bool subOptimal,
        bool calculateSensitivity, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials, ConcurrentQueue<FormulaMessageRow> formulaErrors)
    {
        // The helpers and both unit converters are built once here and shared by every
        // SolutionSubModel call.
        var visualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
        var formulaDataCalculateCompositionAmountsHelper =
            new FormulaDataCalculateCompositionAmountsHelper(_businessServices, visualValuesHelper);

        var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
        var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();

        // Shared by all formulas so GetMaterialAmounts can keep running totals for recipes that
        // occur more than once. It is a concurrent dictionary because the formulas may run in
        // parallel.
        var optimizableRecipesThatOccurMultipleTimesTotalAmount = new ConcurrentDictionary<NorrorelTypedId, double>();

        // Starts each (material, site) key with its fixed amount as both minimum and maximum, so a
        // fixed 5 begins as (5, 5). Each formula then adds to both ends.
        var sumExtremaByMaterial = fixedAmountsMaterials.ToConcurrentDictionary(
            x => (x.Key.MaterialTypedId, x.Key.SiteId),
            x => (x.Value, x.Value));

        if (inParallel)
        {
            // In the parallel path every body writes to the same concurrent dictionaries. All
            // updates go through AddOrUpdate, so additions from different formulas are not lost.
            Parallel.ForEach(formulas, new ParallelOptions(), mainFormula =>
            {
                // Passes standAlone false, useSolution true and calculateObjectiveRanges false, so
                // sensitivity runs without objective ranges and no per-unit forecast scaling is
                // applied.
                SolutionSubModel(optimizer, model, false, mappedDimensionId, mainFormula,
                    dimensionFormulaRelatedData, formulasByTypedId, true, solverSolution,
                    formulaDataCalculateCompositionAmountsHelper, unitConverterComposition,
                    unitConverterNutrient, externalConstraintsById, optimizableRecipesThatOccurMultipleTimes,
                    optimizableRecipesThatOccurMultipleTimesTotalAmount, calculateAmounts, subOptimal, calculateSensitivity, false, formulaErrors);

                CalculateSumExtremaByMaterialForFormula(sumExtremaByMaterial, mainFormula);
            });
        }
        else
        {
            foreach (var mainFormula in formulas)
            {
                SolutionSubModel(optimizer, model, false, mappedDimensionId, mainFormula,
                    dimensionFormulaRelatedData, formulasByTypedId, true, solverSolution,
                    formulaDataCalculateCompositionAmountsHelper, unitConverterComposition,
                    unitConverterNutrient, externalConstraintsById, optimizableRecipesThatOccurMultipleTimes,
                    optimizableRecipesThatOccurMultipleTimesTotalAmount, calculateAmounts, subOptimal, calculateSensitivity, false, formulaErrors);

                CalculateSumExtremaByMaterialForFormula(sumExtremaByMaterial, mainFormula);
            }
        }

        // _hasOnlyMarket decides which constraint list receives the totals. Constraints whose
        // SiteId is -1 are skipped in both cases.
        if (_hasOnlyMarket)
        {
            SetVisualSumExtrema(_recipeMultiblend.MaterialMarketConstraints.Where(x => x.DimensionId == mappedDimensionId)
                .Where(x => x.SiteId != -1),
                sumExtremaByMaterial, optimizer.UnitConverter);
        }
        else
        {
            SetVisualSumExtrema(_recipeMultiblend.MaterialConstraints.Where(x => x.DimensionId == mappedDimensionId)
                .Where(x => x.SiteId != -1),
                sumExtremaByMaterial, optimizer.UnitConverter);
        }

    }

    /// <summary>
    /// A constraint whose (material, site) key is missing gets the default pair (0, 0) from
    /// GetValueOrDefault, so it shows zero for both minimum and maximum. Both values are converted
    /// from the base unit into the working data set's consumption weight unit.
    /// </summary>
    private void SetVisualSumExtrema<T>(IEnumerable<T> projectMaterialConstraints,
        ConcurrentDictionary<(NorrorelTypedId MaterialTypedId, int SiteId), (double Minimum, double Maximum)>
            sumExtremaByMaterial, UnitConverter.UnitConverter unitConverter)
        where T : IHasMaterialTypedId, IHasSiteId, IHasVisualSumExtrema
    {
        foreach (var constraint in projectMaterialConstraints)
        {
            var (minimum, maximum) = sumExtremaByMaterial.GetValueOrDefault((constraint.MaterialTypedId, constraint.SiteId));

            constraint.VisualSumMinima = unitConverter.ConvertValueFromBaseToUnit(minimum,
                _businessServices.WorkingDataSet.ConsumptionWeightUnitId, false);
            constraint.VisualSumMaxima = unitConverter.ConvertValueFromBaseToUnit(maximum,
                _businessServices.WorkingDataSet.ConsumptionWeightUnitId, false);
        }
    }

    /// <summary>
    /// Adds one formula's possible material usage, scaled by its Forecast, to the running totals.
    /// If IsFixed is true it takes the composition amounts; otherwise it takes the formula's active
    /// material constraints, optionally narrowed by swing constraints.
    /// </summary>
    private void CalculateSumExtremaByMaterialForFormula(
        ConcurrentDictionary<(NorrorelTypedId MaterialTypedId, int SiteId), (double Minimum, double Maximum)>
            sumExtremaByMaterial, MultiblendFormula mainFormula)
    {
        // The formula's own OptimizationOn is passed only when it is formulated as a concentrate;
        // in every other case OptimizationOnTotal is passed.
        var hasNoEquationWithExactlyOneTotalKeyword = SolverHelper.IsFixed(
            mainFormula.FormulaData.FormulateAsConcentrate
                ? mainFormula.FormulaData.OptimizationOn
                : BestmixFormulaOptimizationOn.OptimizationOnTotal,
            mainFormula.FormulaData.IsConcentrate, mainFormula.FormulaData,
            mainFormula.FormulaData, false);

        var evaporationFactor = mainFormula.FormulaData.EvaporationFactor;
        var siteId = mainFormula.FormulaData.SiteId;

        // Example for this branch: AmountAbsolute 0.2 with Forecast 1000 gives (200, 200). A null
        // AmountAbsolute with evaporation factor 0.9 gives (0, 900), so an unknown amount can
        // range from nothing up to the whole evaporated forecast.
        if (hasNoEquationWithExactlyOneTotalKeyword)
        {
            foreach (var compositionValue in mainFormula.FormulaData.Composition)
            {
                var minimum = (compositionValue.AmountAbsolute ?? 0) * mainFormula.Forecast;
                var maximum = (compositionValue.AmountAbsolute ?? evaporationFactor) * mainFormula.Forecast;

                // When the key already exists, both ends are added to the stored pair. The same
                // material used by several formulas at one site therefore adds up into one total.
                sumExtremaByMaterial.AddOrUpdate((compositionValue.MaterialTypedId, siteId), (minimum, maximum), (_, x) =>
                    (x.Minimum + minimum, x.Maximum + maximum));
            }
        }
        else
        {
            // Swing material constraints take part only when the setting resolves to true, and
            // then only the active ones. In every other case the list is empty and the join below
            // matches nothing.
            var swingMaterialConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraintsToFormula(
                    _recipeMultiblend.ApplySwingConstraintsSettingName,
                    mainFormula.FormulaData.Model.ApplySwingConstraints) == true
                ? mainFormula.FormulaData.SwingConstraints?.MaterialConstraints?.Where(x => x.Active) ?? []
                : [];

            // GroupJoin followed by SelectMany over DefaultIfEmpty works as a left outer join.
            // Each used, optimizer-available material constraint is paired with each matching
            // swing constraint, or with null when none matches. A material with two active swing
            // constraints is therefore counted twice.
            foreach (var (materialConstraint, swingConstraint) in mainFormula.FormulaData.MaterialConstraints
                         .Where(x => x.Use && x.AvailableForOptimizer)
                         .GroupJoin(swingMaterialConstraints,
                             x => x.MaterialTypedId,
                             y => y.MaterialTypedId,
                             (x, y) => new
                             {
                                 MaterialConstraint = x,
                                 SwingConstraints = y,
                             })
                         .SelectMany(x => x.SwingConstraints.DefaultIfEmpty(), (x, y) => (x.MaterialConstraint, y)))
            {
                (double globalMinimum, double globalMaximum) CalculateGlobalMinimumAndMaximumForMaterialInFormula()
                {
                    // Only Amount and Absolute constraints take their bounds from the constraint
                    // values. Any other type contributes the widest range: zero up to the
                    // evaporation factor times Forecast.
                    if (materialConstraint.ConstraintTypeName is
                        nameof(BestmixFormulaMaterialConstraintType.Amount) or
                        nameof(BestmixFormulaMaterialConstraintType.Absolute))
                    {
                        return (CalculateGlobalMinimumForMaterialInFormula(materialConstraint, swingConstraint,
                                evaporationFactor) * mainFormula.Forecast,
                            CalculateGlobalMaximumForMaterialInFormula(materialConstraint, swingConstraint,
                                evaporationFactor) * mainFormula.Forecast);
                    }

                    return (0, evaporationFactor * mainFormula.Forecast);
                }

                var (globalMinimum, globalMaximum) = CalculateGlobalMinimumAndMaximumForMaterialInFormula();

                sumExtremaByMaterial.AddOrUpdate((materialConstraint.MaterialTypedId, siteId),
                    (globalMinimum, globalMaximum),
                    (_, x) => (x.Minimum + globalMinimum, x.Maximum + globalMaximum));
            }
        }
    }

    /// <summary>
    /// Combines the constraint's minimum with the swing minimum through
    /// _hasMinMaxLowerUpperLimitLocal; a null swing constraint passes null. Amount constraints are
    /// scaled by the evaporation factor, so 0.1 with factor 0.9 gives 0.09. A null result stays
    /// null through the multiplication and then becomes 0.
    /// </summary>
    private double CalculateGlobalMinimumForMaterialInFormula(MaterialConstraint materialConstraint, SwingMaterialConstraint swingConstraint, double evaporationFactor)
    {
        var actualMinimum = _hasMinMaxLowerUpperLimitLocal.ActualMinimum(materialConstraint, swingConstraint?.Minimum);

        if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
        {
            actualMinimum *= evaporationFactor;
        }

        return actualMinimum ?? 0;
    }

    /// <summary>
    /// Mirrors the minimum calculation. A null maximum falls back to the evaporation factor, so an
    /// open upper bound means the whole evaporated amount. The caller multiplies the result by
    /// Forecast.
    /// </summary>
    private double CalculateGlobalMaximumForMaterialInFormula(MaterialConstraint materialConstraint, SwingMaterialConstraint swingConstraint, double evaporationFactor)
    {
        var actualMaximum = _hasMinMaxLowerUpperLimitLocal.ActualMaximum(materialConstraint, swingConstraint?.Maximum);

        if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
        {
            actualMaximum *= evaporationFactor;
        }

        return actualMaximum ?? evaporationFactor;
    }

    /// <summary>
    /// Applies the solution to one formula. It optionally fills in amounts and composition, calls
    /// the model for this formula's main entity, prepares sensitivity data when useSolution is set,
    /// and records Optimal or Infeasible when calculateAmounts is set.
    /// </summary>
    private void SolutionSubModel(Optimizer optimizer, SolverModel model,
        bool standAlone, int? mappedDimensionId, MultiblendFormula mainFormula,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, bool useSolution, SolverSolution solverSolution,
        FormulaDataCalculateCompositionAmountsHelper formulaDataCalculateCompositionAmountsHelper, UnitConverterComposition unitConverterComposition,
        UnitConverterNutrient unitConverterNutrient, IDictionary<int, ExternalConstraint> externalConstraintsById,
        HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes,
        ConcurrentDictionary<NorrorelTypedId, double> optimizableRecipesThatOccurMultipleTimesTotalAmount, bool calculateAmounts,
        bool subOptimal, bool calculateSensitivity, bool calculateObjectiveRanges,
        ConcurrentQueue<FormulaMessageRow> formulaErrors)
    {
        // Starts true only for an Optimal solver status. Afterwards it can only be cleared, never
        // set again.
        var hasSolution = solverSolution.Status == SolverStatus.Optimal;

        var mainFormulaTypedId = mainFormula.FormulaData.GetTypedId();
        if (calculateAmounts)
        {
            // Called with no-op callbacks and a factor of 1. This is the call that fills
            // optimizableRecipesThatOccurMultipleTimesTotalAmount, which is shared with the other
            // formulas.
            optimizer.GetMaterialAmounts(model, mappedDimensionId, mainFormula.FormulaData, "", mainFormula.FormulaData, useSolution, solverSolution, 1,
                _ => { }, _ => { }, false,
                optimizableRecipesThatOccurMultipleTimes, optimizableRecipesThatOccurMultipleTimesTotalAmount);

            // Because of &=, a false result from ConvertSolution2Absolute marks this formula
            // Infeasible even when the solver reported Optimal.
            hasSolution &= ConvertSolution2Absolute(model, mappedDimensionId, mainFormula.FormulaData, useSolution, solverSolution, externalConstraintsById, mainFormulaTypedId, formulaErrors);

            // Composition amounts are recalculated only after the amounts have been read and
            // converted.
            formulaDataCalculateCompositionAmountsHelper.CalculateAmounts(mainFormula.FormulaData,
                dimensionFormulaRelatedData, formulasByTypedId, unitConverterComposition, unitConverterNutrient);
        }

        // Runs for every formula, even when calculateAmounts is false, and before the
        // SensitivityHelper is built on the same model.
        model.WithConstraintForMainEntity(mainFormulaTypedId, mappedDimensionId);

        if (useSolution)
        {
            var workingDataSet = _businessServices.WorkingDataSet;
            // Standalone runs take the base value of one price weight unit and divide the forecast
            // by it. With a forecast of 1000 and a factor of 1000, forecastFactor is 1. Otherwise
            // both factors are 1. The .Value call requires the conversion to return a value.
            var toConsumptionWeightFactor = standAlone
                ? optimizer.UnitConverter.ConvertValueFromUnitToBase(1, workingDataSet.PriceWeightUnitId).Value
                : 1;
            var totalForecast = mainFormula.Forecast;
            var forecastFactor = standAlone ? totalForecast / toConsumptionWeightFactor : 1;

            var sensitivityHelper = new SensitivityHelper(_businessServices, optimizer, model, solverSolution,
                mappedDimensionId, mainFormula.FormulaData, forecastFactor, totalForecast);

            // Initialization runs whenever useSolution is set. The individual sensitivity setters
            // run only when calculateSensitivity is true.
            sensitivityHelper.InitSensitivityData();

            if (calculateSensitivity)
            {
                sensitivityHelper.SetMaterialsSensitivity(calculateObjectiveRanges);
                sensitivityHelper.SetConsolidatedMaterialSensitivity();
                sensitivityHelper.SetInternalMaterialConstraintSensitivity();
                sensitivityHelper.SetExternalMaterialConstraintSensitivity();
                sensitivityHelper.SetNutrientConstraintSensitivity();
                sensitivityHelper.SetConcentrateRatioConstraintSensitivity();
                sensitivityHelper.SetDeclarationPrioritySensitivity();
            }
        }

        if (calculateAmounts)
        {
            // The status is written only when amounts were calculated; otherwise the earlier
            // status is left as it was.
            mainFormula.FormulaProjectFormula.OptimizationStatusName = hasSolution
                ? BestmixFormulaOptimizationStatus.Optimal.Name
                : BestmixFormulaOptimizationStatus.Infeasible.Name;
        }
    }
    /// <summary>
    /// Each factory builds a project-level constraint from the typed id's DomainTypeName and Id,
    /// the site and the dimension, with Use set to true.
    /// </summary>
    private static FormulaProjectMaterialMarketConstraint CreateMarketConstraint(NorrorelTypedId materialTypedId,
        int siteId, int? mappedDimensionId) => new(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId) { Use = true };

    /// <summary>
    /// The stock and contract-stock versions build the same type and differ only in their
    /// BestmixStockSubType.
    /// </summary>
    private static FormulaProjectMaterialStockConstraint CreateStockConstraint(NorrorelTypedId materialTypedId,
        int siteId, int? mappedDimensionId) => new(materialTypedId.DomainTypeName, materialTypedId.Id, siteId,
        BestmixStockSubType.Stock, mappedDimensionId) { Use = true };

    private static FormulaProjectMaterialStockConstraint
        CreateContractStockConstraint(NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId) => new(
        materialTypedId.DomainTypeName, materialTypedId.Id, siteId, BestmixStockSubType.Contract,
        mappedDimensionId) { Use = true };

    private static FormulaProjectContractMaterialConstraint CreateContractConstraint(NorrorelTypedId materialTypedId,
        int siteId, int? mappedDimensionId) =>
        new(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId) { Use = true };

    /// <summary>
    /// The transfer versions take separate, non-nullable from and to dimension ids instead of one
    /// optional dimension.
    /// </summary>
    private static FormulaProjectMaterialMarketTransferConstraint CreateMarketTransferConstraint(
        NorrorelTypedId materialTypedId, int siteId, int mappedFromDimensionId, int mappedToDimensionId) => new(
        materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedFromDimensionId,
        mappedToDimensionId) { Use = true };

    private static FormulaProjectMaterialStockTransferConstraint CreateStockTransferConstraint(
        NorrorelTypedId materialTypedId, int siteId, int mappedFromDimensionId, int mappedToDimensionId) => new(
        materialTypedId.DomainTypeName, materialTypedId.Id, siteId, BestmixStockSubType.Stock, mappedFromDimensionId,
        mappedToDimensionId) { Use = true };

    private static FormulaProjectMaterialStockTransferConstraint CreateContractStockTransferConstraint(
        NorrorelTypedId materialTypedId, int siteId, int mappedFromDimensionId, int mappedToDimensionId) => new(
        materialTypedId.DomainTypeName, materialTypedId.Id, siteId, BestmixStockSubType.Contract,
        mappedFromDimensionId, mappedToDimensionId) { Use = true };

    private static FormulaProjectMaterialConstraint CreateConsumptionConstraint(NorrorelTypedId materialTypedId,
        int siteId, int? mappedDimensionId) =>
        new(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId) { Use = true };

    private static FormulaProjectConsolidatedMaterialConstraint CreateConsolidatedConstraint(
        NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId) => new(materialTypedId.DomainTypeName,
        materialTypedId.Id, siteId, mappedDimensionId) { Use = true };
}
