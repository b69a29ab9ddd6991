using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Marks the formulas of the dimension as being optimized; CleanupFormulaData resets the flag
    /// once the solution has been read.
    /// </summary>
    private static void PrepareFormulasForOptimization(List<MultiblendFormula> formulas, RecipeMultiblendDimensionData dimensionData)
    {
        foreach (var formula in formulas)
        {
            formula.FormulaData.Optimizing = true;
        }
    }

    /// <summary>
    /// A contract constraint names its contract through the material id; null when the contract is
    /// not loaded.
    /// </summary>
    private Contract ConvertToContract(FormulaProjectContractMaterialConstraint contractMaterialConstraint)
    {
        return _sharedState.GlobalFormulaRelatedData.MultiblendContractsById.GetValueOrDefault(contractMaterialConstraint.MaterialTypedId.Id);
    }

    private static FormulaProjectContractMaterialConstraint CreateContractMaterialConstraint(NorrorelTypedId materialTypedId, int? dimensionId, int siteId, bool use, double? maximum, double? minimum, double? consumption)
        => new(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, dimensionId) { Use = use, Maximum = maximum, Minimum = minimum, Consumption = consumption };

    /// <summary>
    /// With bin allocation, an ingredient consumed at a site needs a bin: a binary variable per
    /// consumption variable switches the consumption between 0 and the range from the recipe's
    /// minimum amount for bin allocation up to the total forecast. Returns the binary variables.
    /// </summary>
    private Task<List<SolverVariable>> CreateBinConstraints(SolverModel model, SolverSubModel subModel, int dimensionId, int? mappedDimensionId,
        FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
        FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
        FormulaProjectInternalMaterialConstraintCollection internalMaterialConstraints,
        double totalForecast,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas,
        Func<int, bool> siteFilter,
        Func<int, int> site,
        Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>> getFixedAmountsMaterials,
        Optimizer optimizer)
    {
        var binVariables = new List<SolverVariable>();
        var minimumAmount = _recipeMultiblend.MinimumAmountForBinAllocation ?? 0;
        if (!_calculateWithBinAllocation || minimumAmount <= 0 || globalConsumptionMaterialDatas == null)
        {
            return Task.FromResult(binVariables);
        }

        foreach (var globalConsumptionMaterialData in globalConsumptionMaterialDatas
                     .Where(x => x.SolverVariable != null
                                 && x.MappedToDimensionId == mappedDimensionId
                                 && x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.Consumption
                                 && x.MaterialTypedId.IsIngredient()
                                 && siteFilter(x.SiteId))
                     .ToList())
        {
            var name = $"{DimensionPrefix(mappedDimensionId)}Bin_{globalConsumptionMaterialData.MaterialTypedId.Id}_{site(globalConsumptionMaterialData.SiteId)}";
            var binVariable = new SolverVariable(name, 0, 1);
            binVariable.SetInteger();
            subModel.SolverMatrix.AddVariable(binVariable);
            subModel.SolverMatrix.AddConstraint(name + "_Max", globalConsumptionMaterialData.SolverVariable - Math.Max(totalForecast, minimumAmount) * binVariable <= 0);
            subModel.SolverMatrix.AddConstraint(name + "_Min", globalConsumptionMaterialData.SolverVariable - minimumAmount * binVariable >= 0);
            binVariables.Add(binVariable);
        }

        return Task.FromResult(binVariables);
    }

    /// <summary>
    /// Writes the solution of the global consumption variables of one dimension back into the
    /// project constraints (consumption per site and in total, and their sensitivity).
    /// </summary>
    private void GlobalSolution(Optimizer optimizer, SolverModel model, int? mappedDimensionId,
        FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
        FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
        FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
        FormulaProjectMaterialStockConstraintCollection materialContractStockConstraints,
        FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints,
        FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        FormulaProjectExternalMaterialConstraintCollection externalMaterialConstraints,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        List<MultiblendFormulaIngredientData> formulaIngredientDatasIncludes,
        Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint,
        SolverSolution solverSolution,
        bool calculateAmounts,
        bool calculateSensitivity,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedObjectiveLowerValues,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedObjectiveUpperValues)
    {
        List<MultiblendOptimizerGlobalConsumptionMaterialData> DatasOfType(MultiblendOptimizerGlobalConsumptionMaterialDataType type)
            => globalConsumptionMaterialDatas?.Where(x => x.MappedToDimensionId == mappedDimensionId && x.MultiblendOptimizerGlobalConsumptionMaterialDataType == type).ToList();

        void Solution<T>(BlobValueCollection<T> constraints, MultiblendOptimizerGlobalConsumptionMaterialDataType type, Func<NorrorelTypedId, int, int?, T> createConstraint)
            where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasConsumption, IHasRestrictionSensitivity, new()
        {
            if (constraints == null)
            {
                return;
            }

            var datas = DatasOfType(type);
            CalculateSiteConsumption(mappedDimensionId, calculateAmounts, solverSolution, datas, constraints, createConstraint);
            CalculateSensitivity(model, mappedDimensionId, calculateSensitivity, solverSolution, optimizer, globalConstraintsAsConstraint, datas, constraints, createConstraint, fixedObjectiveLowerValues, fixedObjectiveUpperValues);
        }

        Solution(materialMarketConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Market, CreateMarketConstraint);
        Solution(materialConsumptionConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Consumption, CreateConsumptionConstraint);
        Solution(materialStockConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock, CreateStockConstraint);
        Solution(materialContractStockConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractStock, CreateContractStockConstraint);
        Solution(contractMaterialConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Contract, CreateContractConstraint);

        if (consolidatedMaterialConstraints != null && formulaIngredientDatasIncludes != null && fixedAmountsMaterials != null && fixedConsolidatedAmountsMaterials != null)
        {
            CalculateConsolidatedConsumption(mappedDimensionId, materialMarketConstraints, materialConsumptionConstraints, consolidatedMaterialConstraints, formulaIngredientDatasIncludes, solverSolution,
                fixedAmountsMaterials, fixedConsolidatedAmountsMaterials, DatasOfType(MultiblendOptimizerGlobalConsumptionMaterialDataType.ConsolidatedMaterialConsumptionConstraint), CreateConsolidatedConstraint);
        }
    }

    /// <summary>
    /// For a multi-dimension recipe, writes the solution of the all-dimension (-1) variables back
    /// into the recipe's all-dimension constraints.
    /// </summary>
    private void GetMultiDimensionGlobalSolution(Optimizer optimizer, SolverModel model, SolverSolution solverSolution, bool calculateSensitivity)
    {
        if (!_recipeMultiblend.IsMultiDimension || _sharedState.GlobalConsumptionMaterialDatas == null)
        {
            return;
        }

        var (materialMarketConstraints, materialConsumptionConstraints, materialStockConstraints, materialContractStockConstraints, contractMaterialConstraints) = GetConstraints(_globalDimensionId, false);
        GlobalSolution(optimizer, model, _globalDimensionId,
            materialConsumptionConstraints, materialMarketConstraints, materialStockConstraints, materialContractStockConstraints, contractMaterialConstraints,
            null,
            FilterDimension<FormulaProjectExternalMaterialConstraintCollection, FormulaProjectExternalMaterialConstraint>(_recipeMultiblend.ExternalMaterialConstraints, _globalDimensionId),
            _sharedState.GlobalConsumptionMaterialDatas, null, _sharedState.GlobalConstraintsAsConstraint, solverSolution, true, calculateSensitivity, null, null, null, null);
    }

    /// <summary>
    /// A transfer's visual price is the price of the material on product basis plus the transfer cost.
    /// </summary>
    private static double? GetVisualPrice(double? visualPriceOnProduct, double? cost = null) => visualPriceOnProduct + (cost ?? 0);

    /// <summary>
    /// A consumption variable can take a new objective coefficient in place only when it has a
    /// solver variable and the model can be restarted.
    /// </summary>
    private bool CanRestart(MultiblendOptimizerGlobalConsumptionMaterialData globalConsumptionMaterialData) => globalConsumptionMaterialData.SolverVariable != null && CanRestart();

    private bool CanRestart(MultiblendFormulaIngredientData formulaIngredientData) => formulaIngredientData.SolverVariable != null && CanRestart();

    /// <summary>
    /// Adds consumption of a material at a site to its consolidated constraint of the dimension,
    /// creating the constraint when there is none yet.
    /// </summary>
    private static void SetConsolidatedConsumption(Func<NorrorelTypedId, int, int?, FormulaProjectConsolidatedMaterialConstraint> createConsolidatedConstraint,
        SolverSolution solverSolution,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials,
        int? mappedDimensionId,
        FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        NorrorelTypedId materialTypedId,
        int siteId,
        double consumption,
        double visualConsumption,
        bool mainLevel)
    {
        var constraint = createConsolidatedConstraint(materialTypedId, siteId, mappedDimensionId);
        if (consolidatedMaterialConstraints.GetByDomainKey(constraint.DomainKey) is { } existingConstraint)
        {
            constraint = existingConstraint;
        }
        else
        {
            consolidatedMaterialConstraints.Add(constraint);
        }

        constraint.Consumption = constraint.Consumption.GetValueOrDefault() + consumption;
    }

    /// <summary>
    /// The share of the formula the single-blend optimization has to fill without the materials
    /// that are only available from stock: the required share less the minimum shares the formula
    /// sets on those materials. The minimum shares are returned through minimumShare.
    /// </summary>
    private static double GetPercentageMinimizer(FormulaData formulaData, double requiredPercentageMinimizer, out double minimumShare)
    {
        minimumShare = formulaData.MaterialConstraints.Where(x => x.IsIngredient && x.Use).Sum(x => x.Minimum.GetValueOrDefault()) / 100;
        return requiredPercentageMinimizer - minimumShare;
    }

    /// <summary>
    /// The message reported for a formula that uses an ingredient that is not available on the
    /// market but only from stock, which the single-blend optimization cannot use.
    /// </summary>
    private static FormulaMessageRow GetFormulaMessageRows(FormulaData formulaData, double percentageMinimizer, ConcurrentDictionary<int, SwingDeviations> swingDeviationsByRecipeId)
    {
        return new FormulaMessageRow(formulaData.GetTypedId(), new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMaterialsUnavailableButWithStock));
    }

    /// <summary>
    /// Sets one visual limit of a main formula's consolidated material constraint (looked up in the
    /// current dimension when not given) and carries the change into the model.
    /// </summary>
    private async Task SetParametricsValueField(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId, ConsolidatedMaterialConstraint consolidatedMaterialConstraint, string fieldName, double? value)
    {
        consolidatedMaterialConstraint ??= GetConsolidatedMaterialConstraint(mainFormulaTypedId, materialTypedId, await GetDimensionData(_sharedState.CurrentDimensionId));
        if (consolidatedMaterialConstraint == null)
        {
            return;
        }

        switch (fieldName)
        {
            case nameof(ConsolidatedMaterialConstraint.VisualMinimum): consolidatedMaterialConstraint.VisualMinimum = value; break;
            case nameof(ConsolidatedMaterialConstraint.VisualMaximum): consolidatedMaterialConstraint.VisualMaximum = value; break;
            case nameof(ConsolidatedMaterialConstraint.VisualLowerLimit): consolidatedMaterialConstraint.VisualLowerLimit = value; break;
            case nameof(ConsolidatedMaterialConstraint.VisualUpperLimit): consolidatedMaterialConstraint.VisualUpperLimit = value; break;
        }

        await SetLocalConsolidatedMaterialConstraint(mainFormulaTypedId, materialTypedId, _recipeMultiblend.ExecuteSingleBlendOptimization);
    }

    /// <summary>
    /// Solves the recipe again, by a restart of the model when possible, else by a full
    /// optimization.
    /// </summary>
    private async Task<RecipeMultiblendOptimizationResult> OptimizeRecipeMultiblend(RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
    {
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
        var optimizer = new Optimizer(_businessServices, unitConverter, priceConverter, _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType, null, null, _recipeMultiblend.UseLocalLowerUpperLimits);
        return await RestartOrOptimizeMultiblend(recipeMultiblendOptimizeArg, priceConverter, new CostsHelper(_businessServices, priceConverter), new RecipeMultiblendDimensionHelper(_recipeMultiblend), optimizer);
    }

    /// <summary>
    /// The global consumption variable of a material at a site in a dimension, if one was created.
    /// </summary>
    private static MultiblendOptimizerGlobalConsumptionMaterialData GetGlobalMaxConsumptionData(List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId)
        => globalConsumptionMaterialDatas?.FirstOrDefault(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMaxConsumption
                                                               && x.MaterialTypedId == materialTypedId && x.SiteId == siteId && x.MappedToDimensionId == mappedDimensionId);

    #region Priority rule

    private static class CommonConstant
    {
        /// <summary>
        /// Share by which a target amount is lowered so that rounding in coefficients does not
        /// rule out a combination that reaches it.
        /// </summary>
        public const double Tolerance = 0.001;
    }

    private static class InvoiceConstants
    {
        public static readonly HashSet<MultiblendOptimizerGlobalConsumptionMaterialDataType> OutgoingStockTransferMaterialDataTypes =
        [
            MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfSiteStockMaterial,
            MultiblendOptimizerGlobalConsumptionMaterialDataType.OutgoingTransferOfContractMaterial
        ];
    }

    /// <summary>
    /// Bound used for a relaxed variable that has no maximum of its own.
    /// </summary>
    private const double CheckMaxBoundDouble = 1000;

    private static double GetMaxVariableValue(ISolver solver, SolverVariable solverVariable) => solverVariable?.Maximum ?? double.MaxValue;

    /// <summary>
    /// The variable's coefficient in the model's objective (0 when it has none).
    /// </summary>
    private static double GetCoefficientFromVariable(SolverModel model, SolverVariable solverVariable)
    {
        var coefficient = 0.0;
        for (var term = model.Objective; term != null; term = term.Next())
        {
            if (term.Variable == solverVariable)
            {
                coefficient += term.Coefficient;
            }
        }

        return coefficient;
    }

    /// <summary>
    /// Takes the variables from the highest coefficient down until their coefficients together
    /// reach the minimal sum.
    /// </summary>
    private static (List<SolverVariable> highestCombination, double sum) HighestOfCombinations(IEnumerable<(double Coefficient, SolverVariable SolverVariable)> variables, double minimalSum)
    {
        var highestCombination = new List<SolverVariable>();
        var sum = 0.0;
        foreach (var (coefficient, solverVariable) in variables.OrderByDescending(x => x.Coefficient))
        {
            if (sum >= minimalSum)
            {
                break;
            }

            highestCombination.Add(solverVariable);
            sum += coefficient;
        }

        return (highestCombination, sum);
    }

    /// <summary>
    /// Picks, among the entries with a variable, those with the highest amounts until together
    /// they cover the minimum (search mode 1: a stock minimum, 2: a market minimum).
    /// </summary>
    private static void HighestOfCombinations(int searchMode, double minimum, ISolver solver, List<MultiblendOptimizerGlobalConsumptionMaterialData> group,
        out List<(double Coefficient, SolverVariable SolverVariable)> highestCombinations)
    {
        var (highestCombination, _) = HighestOfCombinations(group.Where(x => x.SolverVariable != null).Select(x => (x.Amount ?? 0.0, x.SolverVariable)), minimum);
        highestCombinations = group.Where(x => highestCombination.Contains(x.SolverVariable)).Select(x => (x.Amount ?? 0.0, x.SolverVariable)).ToList();
    }

    private IHasUseMinMaxLowerUpperLimit XStockConstraint(MultiblendOptimizerGlobalConsumptionMaterialData data) => XStockConstraint(data, null);

    /// <summary>
    /// The stock constraint of the entry's material and site in its dimension.
    /// </summary>
    private IHasUseMinMaxLowerUpperLimit XStockConstraint(MultiblendOptimizerGlobalConsumptionMaterialData data, IEnumerable<FormulaProjectMaterialStockConstraint> materialStockConstraints)
        => (materialStockConstraints ?? _recipeMultiblend.MaterialStockConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name))
            .FirstOrDefault(x => x.MaterialTypedId == data.IngredientTypedId && x.SiteId == data.SiteId && x.DimensionId == data.MappedToDimensionId);

    private IHasUseMinMaxLowerUpperLimit XContractStockConstraint(MultiblendOptimizerGlobalConsumptionMaterialData data)
        => _recipeMultiblend.MaterialStockConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name)
            .FirstOrDefault(x => x.MaterialTypedId == data.IngredientTypedId && x.SiteId == data.SiteId && x.DimensionId == data.MappedToDimensionId);

    private IHasUseMinMaxLowerUpperLimit XMarketConstraint(MultiblendOptimizerGlobalConsumptionMaterialData data)
        => _recipeMultiblend.MaterialMarketConstraints
            .FirstOrDefault(x => x.MaterialTypedId == data.IngredientTypedId && x.SiteId == data.SiteId && x.DimensionId == data.MappedToDimensionId);

    /// <summary>
    /// The stock transfer of the entry's material and site between its two dimensions.
    /// </summary>
    private static IHasUseMinMaxLowerUpperLimit XStockTransferConstraint(MultiblendOptimizerGlobalConsumptionMaterialData data, IEnumerable<FormulaProjectMaterialStockTransferConstraint> materialStockTransferConstraints)
        => materialStockTransferConstraints?
            .FirstOrDefault(x => x.MaterialTypedId == data.IngredientTypedId && x.SiteId == data.SiteId && x.FromDimensionId == data.MappedFromDimensionId && x.ToDimensionId == data.MappedToDimensionId);

    #endregion
}
