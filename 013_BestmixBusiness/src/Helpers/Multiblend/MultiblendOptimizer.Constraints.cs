/*
 * Builds the linear constraints and objective terms of a multiblend optimization model on a
 * SolverModel and its SolverSubModel. CreateConsumptionConstraints drives the work. It runs a
 * fixed sequence of site-level, global, consolidated, bin and external-sum steps, first for real
 * sites and then for the excess dummy site, and stops running steps once the result carries a
 * GlobalResult. CreateConstraint ties a set of new bounded total variables to a weighted sum of
 * existing variables plus a fixed value; in sub-optimal mode it moves their bounds into relax
 * constraints built by CreateRelaxConstraint. Those relax constraints are recorded in the shared
 * globalConstraintsAsConstraint map, and CreateGlobalObjectiveFunction adds the material prices of
 * real-site consumption to the model objective.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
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
    /// Creates one solver variable per total variable and one equality constraint named
    /// constraintName that makes the totals equal the factor-weighted sum of the given variables
    /// plus fixedValue. Each total variable is added to the sub-model matrix, priced into the model
    /// objective when its price is non-zero, and returned to the caller. upperLimit only matters
    /// when subOptimal is true.
    /// </summary>
    private static List<Optimization.Solvers.SolverVariable> CreateConstraint(SolverModel model, SolverSubModel subModel, string constraintName, IEnumerable<CreateConstraintTotalVariable> totalVariables, IEnumerable<CreateConstraintVariable> variables, double fixedValue, bool subOptimal, Optimizer optimizer, double maxCost, List<Optimization.Solvers.SolverVariable> relaxVariables, Dictionary<Optimization.Solvers.SolverVariable, SolverConstraint> globalConstraintsAsConstraint, double? upperLimit = null)
    {
        var slackVariables = new List<Optimization.Solvers.SolverVariable>();
        SolverTerm? left = null;
        var objective = model.Objective;
        foreach (var totalVariable in totalVariables)
        {
            // In normal mode the variable takes the hard Minimum and Maximum bounds. In
            // sub-optimal mode it has no lower bound and only upperLimit as its upper bound, so
            // Minimum and Maximum are left to the relax constraint created below.
            var variable = new Optimization.Solvers.SolverVariable(totalVariable.Name, minimum: !subOptimal ? totalVariable.Minimum : null, maximum: subOptimal ? upperLimit : totalVariable.Maximum);
            slackVariables.Add(variable);
            subModel.SolverMatrix.AddVariable(variable);
            // Totals enter the left side negated while the factor terms are added positively
            // below, so the constraint reads sum(factor * variable) - sum(totals) = -fixedValue.
            SolverTerm.Add(ref left, -variable);

            if (subOptimal)
            {
                // Keeps Maximum as the relax upper bound only when it is tighter than upperLimit,
                // because a looser Maximum is already covered by the hard upperLimit bound.
                // Example: Maximum 50 with upperLimit 40 gives null; Maximum 30 with upperLimit 40
                // gives 30; with no upperLimit any Maximum is kept.
                var sub = totalVariable.Maximum is not null && (upperLimit is null || totalVariable.Maximum < upperLimit) ? totalVariable.Maximum : null;
                if (totalVariable.Minimum is not null || sub is not null)
                {
                    // No relax constraint is created when there is neither a Minimum nor a tighter
                    // Maximum, since the variable would then have no bound to relax.
                    CreateRelaxConstraint(variable, totalVariable.Minimum, sub, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                }
            }

            // Add the price to the objective.
            if (totalVariable.Price != 0)
            {
                // The priced term goes into the local objective, which is written back to the
                // model after the loop.
                SolverTerm.Add(ref objective, totalVariable.Price * variable);
            }
        }
        // SolverTerm.Add works by ref on the local objective, so without this write-back the price
        // terms added above would be lost.
        model.Objective = objective;

        foreach (var constraintVariable in variables)
        {
            // Unlike prices, factors are not filtered, so a zero factor still adds a term.
            SolverTerm.Add(ref left, constraintVariable.Factor * constraintVariable.SolverVariable);
        }
        // Both bounds are -fixedValue, making this an equality. Example: factors 2 and 3 on
        // variables with values 4 and 1, with fixedValue 5, give 2*4 + 3*1 - total = -5, so a
        // single total equals 16.
        subModel.SolverMatrix.AddConstraint(constraintName, -fixedValue <= left <= -fixedValue);
        return slackVariables;
    }

    /// <summary>
    /// Adds a soft-bound constraint named "RELAX_" plus the variable name: the variable plus a
    /// relax term from the optimizer must lie between minimum and maximum. The constraint is stored
    /// under the variable in globalConstraintsAsConstraint, and Dictionary.Add throws if the same
    /// variable gets a second relax constraint.
    /// </summary>
    private static void CreateRelaxConstraint(Optimization.Solvers.SolverVariable solverVariable, double? minimum, double? maximum, SolverSubModel subModel, Optimizer optimizer, double maxCost, List<Optimization.Solvers.SolverVariable> relaxVariables, Dictionary<Optimization.Solvers.SolverVariable, SolverConstraint> globalConstraintsAsConstraint)
    {
        // Inverted bounds are collapsed to the maximum so the range is never empty; for example,
        // minimum 10 and maximum 8 become 8 <= expr <= 8.
        if (minimum is not null && maximum is not null && minimum > maximum)
        {
            minimum = maximum;
        }
        // The optimizer builds the relax term on the sub-model from the variable, its bounds, its
        // name, maxCost and the shared relaxVariables list.
        var expr = solverVariable + optimizer.CreateRelaxTerm(subModel, solverVariable, minimum, maximum, false, solverVariable.Name, maxCost, relaxVariables, true);
        var constraint = subModel.SolverMatrix.AddConstraint("RELAX_" + solverVariable.Name, minimum <= expr <= maximum);
        globalConstraintsAsConstraint.Add(solverVariable, constraint);
    }

    /// <summary>
    /// Adds price * priceFactor * variable to the model objective for each consumption entry at a
    /// real site. Entries of the excess dummy site and entries of other data types, such as stock
    /// or transfers, get no price here.
    /// </summary>
    private void CreateGlobalObjectiveFunction(SolverModel model, Optimizer optimizer, int? ingredientPricelistId, double priceFactor, CostsHelper costsHelper, RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, Domain.Dtos.PriceData>>> pricesCacheBySiteAndPriceListId)
    {
        // Add the material prices to the objective function.
        var objective = model.Objective;
        // Grouping by site means the price cache for each site is looked up once rather than once
        // per entry.
        foreach (var groupBySite in globalConsumptionMaterialDatas.Where(x => x.SiteId != MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId && x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.Consumption).GroupBy(x => x.SiteId))
        {
            var pricesCacheBySiteId = pricesCacheBySiteAndPriceListId.GetValueForKey(groupBySite.Key);
            // A null price list id is looked up as key 0, and a lookup that yields null falls back
            // to an empty collection, leaving GetMaterialPrice to handle the missing prices.
            var pricesCacheByPriceListId = pricesCacheBySiteId?.GetValueForKey(ingredientPricelistId ?? 0) ?? [];
            foreach (var variable in groupBySite)
            {
                // A material without a price counts as 0 and adds nothing to the objective.
                var price = recipeMultiblendMaterialPricesHelper.GetMaterialPrice(ingredientPricelistId, variable.MaterialTypedId, pricesCacheByPriceListId) ?? 0;
                if (price != 0)
                {
                    SolverTerm.Add(ref objective, price * priceFactor * variable.SolverVariable);
                }
            }
        }
        // Writes back the locally extended objective, since SolverTerm.Add changed only the local
        // term.
        model.Objective = objective;
    }

    /// <summary>
    /// Builds all consumption-related constraints of one dimension in a fixed order and returns the
    /// binary variables created by the bin steps. Most steps run twice: once for real sites with
    /// each site id kept as is, and once for the excess dummy site, where every site id is mapped
    /// to ExcessDummySiteId. The same relaxVariables list and globalConstraintsAsConstraint map are
    /// shared by every step that takes them.
    /// </summary>
    async Task<List<Optimization.Solvers.SolverVariable>> CreateConsumptionConstraints(
        ISolver solver,
        Optimizer optimizer,
        SolverModel model, SolverSubModel subModel,
        IDictionary<int, Domain.DomainObjects.ExternalConstraint> externalConstraintsById,
        int dimensionId,
        int? mappedDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials,
        FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
        FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
        FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
        FormulaProjectMaterialStockConstraintCollection materialContractStockConstraints,
        FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints,
        FormulaProjectMaterialMarketTransferConstraintCollection materialMarketTransferConstraints,
        FormulaProjectMaterialStockTransferConstraintCollection materialStockTransferConstraints,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        FormulaProjectInternalMaterialConstraintCollection internalMaterialConstraints,
        FormulaProjectExternalMaterialConstraintCollection externalMaterialConstraints,
        double totalForecast,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas, bool subOptimal, double maxCost,
        List<Optimization.Solvers.SolverVariable> relaxVariables,
        Dictionary<Optimization.Solvers.SolverVariable, SolverConstraint> globalConstraintsAsConstraint,
        RecipeMultiblendOptimizationResult result)
    {
        // Include constraints for real sites run unconditionally. They receive result, as does the
        // excess-site include call below, and no other step gets it.
        CreateConsumptionIncludeConstraints(
            model,
            subModel,
            mappedDimensionId,
            materialConsumptionConstraints,
            materialMarketConstraints,
            globalConsumptionMaterialDatas,
            formulaIngredientDatas,
            siteId => siteId != MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
            siteId => siteId,
            () => fixedAmountsMaterials,
            subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint, result);

        // From here on each step checks result.GlobalResult. Once it is set, the remaining steps
        // are skipped and the bin variables gathered so far are returned, which may be an empty
        // list.
        if (result.GlobalResult == null)
        {
            // Same include constraints for the excess dummy site: the filter selects only its
            // entries and the site mapper maps every id to ExcessDummySiteId.
            CreateConsumptionIncludeConstraints(
                model,
                subModel,
                mappedDimensionId,
                materialConsumptionConstraints,
                materialMarketConstraints,
                globalConsumptionMaterialDatas,
                formulaIngredientDatas,
                siteId => siteId == MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                siteId => MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                () => fixedAmountsMaterials,
                subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint, result);
        }

        if (result.GlobalResult == null)
        {
            // Site-level market bounds are built before the global ones created further down with
            // ExcessDummySiteId, and they use notAvailableMaterials.
            SetSiteMarketConstraints(solver, subModel, mappedDimensionId, notAvailableMaterials, materialMarketConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            // The stock helper runs twice with different data types, stock sub types, constraint
            // collections and stock data maps: plain stock here, then contract stock below.
            SetSiteStockConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock, Domain.NorrorelEnums.BestmixStockSubType.Stock, materialStockConstraints, globalConsumptionMaterialDatas, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }
        if (result.GlobalResult == null)
        {
            SetSiteStockConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractStock, Domain.NorrorelEnums.BestmixStockSubType.Contract, materialContractStockConstraints, globalConsumptionMaterialDatas, contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            SetSiteContractConstraints(model, subModel, mappedDimensionId, contractMaterialConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            // One helper builds all transfer constraints. The data type selects the entries and
            // the passed method builds each constraint, for market, stock and contract transfers
            // in turn.
            SetSiteTransferConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialDataType.MarketTransfer, materialMarketTransferConstraints, CreateMarketTransferConstraint, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            SetSiteTransferConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialDataType.StockTransfer, materialStockTransferConstraints, CreateStockTransferConstraint, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }
        if (result.GlobalResult == null)
        {
            SetSiteTransferConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractTransfer, materialStockTransferConstraints, CreateContractStockTransferConstraint, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            // Priority rules receive all the stock, contract and transfer collections, both stock
            // data maps, the fixed amounts and totalForecast.
            SetPriorityRuleConstraints(model, subModel, mappedDimensionId, materialStockConstraints, materialContractStockConstraints, contractMaterialConstraints, materialMarketTransferConstraints, materialStockTransferConstraints, globalConsumptionMaterialDatas, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, fixedAmountsMaterials, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint, totalForecast);
        }

        if (result.GlobalResult == null)
        {
            // Site consumption constraints use notAvailableMaterials, as the site market step
            // does.
            SetSiteConsumptionConstraints(solver, subModel, mappedDimensionId, notAvailableMaterials, materialConsumptionConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            // Global steps receive ExcessDummySiteId explicitly, for market, stock, contract
            // stock, contract and consumption constraints in that order.
            CreateGlobalMarketConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId, notAvailableMaterials, materialMarketConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }
        if (result.GlobalResult == null)
        {
            CreateGlobalStockConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId, materialStockConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }
        if (result.GlobalResult == null)
        {
            CreateGlobalContractStockConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId, materialContractStockConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            CreateGlobalContractConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId, contractMaterialConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            CreateGlobalConsumptionConstraints(model, subModel, mappedDimensionId, MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId, notAvailableMaterials, materialConsumptionConstraints, globalConsumptionMaterialDatas, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            // Consolidated constraints use fixedConsolidatedAmountsMaterials rather than
            // fixedAmountsMaterials, first for real sites and then for the excess dummy site.
            CreateConsolidatedConsumptionConstraints(
                model, subModel, mappedDimensionId, consolidatedMaterialConstraints, globalConsumptionMaterialDatas, formulaIngredientDatas,
                siteId => siteId != MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                siteId => siteId,
                fixedConsolidatedAmountsMaterials,
                subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            CreateConsolidatedConsumptionConstraints(
                model, subModel, mappedDimensionId, consolidatedMaterialConstraints, globalConsumptionMaterialDatas, formulaIngredientDatas,
                siteId1 => siteId1 == MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                siteId => MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                fixedConsolidatedAmountsMaterials,
                subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        // Collects the binary variables from both bin passes; this list is the method's only
        // return value.
        var binVariables = new List<Optimization.Solvers.SolverVariable>();
        if (result.GlobalResult == null)
        {
            // Bin constraints take internalMaterialConstraints and totalForecast but none of the
            // relax arguments passed to the other steps.
            binVariables.AddRange(await CreateBinConstraints(
                model, subModel,
                dimensionId, mappedDimensionId,
                materialMarketConstraints, materialConsumptionConstraints,
                internalMaterialConstraints,
                totalForecast,
                globalConsumptionMaterialDatas, formulaIngredientDatas,
                siteId => siteId != MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                siteId => siteId,
                () => fixedConsolidatedAmountsMaterials,
                optimizer));
        }
        if (result.GlobalResult == null)
        {
            // Second bin pass, for the excess dummy site; its variables are appended after those
            // of the real sites.
            binVariables.AddRange(await CreateBinConstraints(
                model, subModel,
                dimensionId, mappedDimensionId,
                materialMarketConstraints, materialConsumptionConstraints,
                internalMaterialConstraints,
                totalForecast,
                globalConsumptionMaterialDatas, formulaIngredientDatas,
                siteId1 => siteId1 == MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                siteId => MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                () => fixedConsolidatedAmountsMaterials,
                optimizer));
        }


        if (result.GlobalResult == null)
        {
            // External material sum constraints resolve external constraints through
            // externalConstraintsById and run for real sites, then for the excess dummy site.
            await CreateGlobalExternalMaterialSumConstraints(model, subModel,
                dimensionId, mappedDimensionId,
                consolidatedMaterialConstraints,
                externalMaterialConstraints,
                globalConsumptionMaterialDatas, formulaIngredientDatas,
                siteId => siteId != MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                siteId => siteId,
                () => fixedConsolidatedAmountsMaterials,
                externalConstraintsById,
                subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }

        if (result.GlobalResult == null)
        {
            await CreateGlobalExternalMaterialSumConstraints(model, subModel,
                dimensionId, mappedDimensionId,
                consolidatedMaterialConstraints,
                externalMaterialConstraints,
                globalConsumptionMaterialDatas, formulaIngredientDatas,
                siteId1 => siteId1 == MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                siteId => MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId,
                () => fixedConsolidatedAmountsMaterials,
                externalConstraintsById,
                subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
        }
        // The list is empty when a GlobalResult was set before either bin pass ran.
        return binVariables;
    }
}
