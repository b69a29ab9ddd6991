/*
 * Prepares production orders for a solver run and collects the outcome in a
 * ProductionOrdersOptimizerOptimizeResult. The two public Optimize methods take the lookup
 * dictionaries from the shared state and pass them, with the orders to solve, to a longer Optimize
 * overload that fills the result object handed to it. The single-order entry uses that order's own
 * settings and relative pricing. The project entry sorts the orders and then either solves each
 * one on its own and merges the results, or solves them all together under the project's lot and
 * material constraints. GetLots resolves the lots an order draws on, and SetTotalOnSub checks and
 * flags basal-parameter settings on included orders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Jaldatia.EquationKeywordParser;
using Jaldatia.EquationKeywordParser.Keywords;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public partial class ProductionOrdersOptimizer
{
    const double _tol = 0.001;

    readonly IBestmixSharedBusinessServices _businessServices;

    readonly HasMinMaxLowerUpperLimit _hasMinMaxLowerUpperLimit;
    readonly double _minimalUsage;

    readonly double _toleranceOnTotalFromSettings;
    /// <summary>
    /// Interpolates nameof into a constant, so the value is "|ProductionOrder|" and follows any
    /// rename of the type.
    /// </summary>
    const string _productionOrderKey = $"|{nameof(ProductionOrder)}|";

    public ProductionOrdersOptimizer(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;

        // Falls back to a minimal lot usage of 1 when the setting is null.
        _minimalUsage = _businessServices.ApplicationSettings.ProcisionMinWeightLot.GetValueOrDefault(1);
        // A null tolerance setting becomes 0, the default for a double.
        _toleranceOnTotalFromSettings = _businessServices.ApplicationSettings.ProcisionToleranceOnTotal.GetValueOrDefault();
        
        // Built once for the ProductionOrder optimization type and reused by every Optimize call
        // on this instance.
        _hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(_businessServices, OptimizationType.ProductionOrder);
    }

    static ProductionOrdersOptimizerOptimizeResult CreateProductionOrdersOptimizerOptimizeResult()
    {
        // Every collection starts empty, so callers can AddRange and SelectMany over results
        // without null checks.
        return new ProductionOrdersOptimizerOptimizeResult { ProductionOrderReportUnavailableMaterialsResults = [], ProductionOrderOptimizationResults = [], LotVisualPriceOnProductByLotId = [] };
    }

    public async Task<ProductionOrdersOptimizerOptimizeResult> Optimize(ISolver solver, ProductionOrder productionOrder, int? ingredientPricelistId, IProcisionSharedState sharedState, List<ProductionRule> productionRules, ProductionOrdersOptimizerSettings optimizerSettings, Action<SolverModel, SolverSubModel, Dictionary<int, List<SolverColumn>>> createExtraConstraints = null)
    {
        // Wraps the single order in a list so the shared overload can handle one order or many the
        // same way.
        var productionOrders = new List<ProductionOrder> { productionOrder };
        var result = CreateProductionOrdersOptimizerOptimizeResult();
        
        var productionOrdersById = sharedState.ProductionOrdersById;
        var productsById = sharedState.ProductsById;
        var productionOrderTemplatesById = sharedState.ProductionOrderTemplatesById;
        var originalExternalConstraintsById = sharedState.ExternalConstraintsById;
        var nutrientsById = sharedState.NutrientsById;
        var projectFormulaCache = sharedState.ProcisionFormulaCache;
        var lotsById = sharedState.LotsById;

        // Passes null for the project-level lot, material and consolidated constraints, since a
        // lone order has none. It takes the no-relax constraints from the settings and uses
        // absolutePrice false.
        await Optimize(ingredientPricelistId, productsById, productionOrdersById, lotsById, productionOrderTemplatesById, productionOrder.OptimizationType, originalExternalConstraintsById, nutrientsById, optimizerSettings.FormulaNoRelaxConstraints, absolutePrice: false, productionOrder.AllowMultilevel, productionOrders, productionRules, solver, projectFormulaCache, result, sharedState.DeclarationIngredientsByIdByDeclarationSetId, sharedState.DeclarationCategoriesByIdByDeclarationSetId, sharedState.DeclarationSetsById, sharedState.LayoutComponentsById, null, null, null, productionOrder.AllowedDeviation, optimizerSettings, createExtraConstraints);
        
        return result;
    }

    public async Task<ProductionOrdersOptimizerOptimizeResult> Optimize(ISolver solver, ProductionOrderProject productionOrderProject, IEnumerable<ProductionOrder> unorderedProductionOrders, IProcisionSharedState sharedState, List<ProductionRule> productionRules, ProductionOrdersOptimizerSettings optimizerSettings, string sortingMethodName, List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints = null, Action<SolverModel, SolverSubModel, Dictionary<int, List<SolverColumn>>> createExtraConstraints = null)
    {
        // Sorts before solving, so the chosen sorting method decides the order in which orders are
        // handed to the solver.
        var productionOrders = ProductionOrderHelper.OrderBySortingMethod(unorderedProductionOrders, sortingMethodName).ToList();
        var result = CreateProductionOrdersOptimizerOptimizeResult();
        
        var productionOrdersById = sharedState.ProductionOrdersById;
        var productsById = sharedState.ProductsById;
        var productionOrderTemplatesById = sharedState.ProductionOrderTemplatesById;
        var originalExternalConstraintsById = sharedState.ExternalConstraintsById;
        var nutrientsById = sharedState.NutrientsById;
        var projectFormulaCache = sharedState.ProcisionFormulaCache;
        var lotsById = sharedState.LotsById;

        // In one-by-one mode each order gets its own result and solve. Production rules and
        // no-relax constraints are left empty, and prices are absolute.
        if (optimizerSettings.OneByOne)
        {
            var results = new List<ProductionOrdersOptimizerOptimizeResult>(productionOrders.Count);
            foreach (var po in productionOrders)
            {
                var productionOrderResult = CreateProductionOrdersOptimizerOptimizeResult();
                results.Add(productionOrderResult);

                await Optimize(productionOrderProject.IngredientPricelistId, productsById, productionOrdersById, lotsById, productionOrderTemplatesById, productionOrderProject.OptimizationType, originalExternalConstraintsById, nutrientsById, null, true, productionOrderProject.AllowMultilevel, [po], [], solver, projectFormulaCache, productionOrderResult, sharedState.DeclarationIngredientsByIdByDeclarationSetId, sharedState.DeclarationCategoriesByIdByDeclarationSetId, sharedState.DeclarationSetsById, sharedState.LayoutComponentsById, null, null, null, productionOrderProject.AllowedDeviation, optimizerSettings, createExtraConstraints);
                
                // Only orders solved without an error token add their per-order results. Failed
                // orders still count in the sums and reports below.
                if (productionOrderResult.Token == null)
                    result.ProductionOrderOptimizationResults.AddRange(productionOrderResult.ProductionOrderOptimizationResults);
            }

            // The first error token found becomes the project token. Any later tokens are dropped.
            result.Token = results.FirstOrDefault(_ => _.Token != null)?.Token;
            // The sum is taken over every per-order result, the failed ones included.
            result.ObjectiveValue = results.Sum(x => x.ObjectiveValue);
            result.TotalPrice = results.Sum(x => x.TotalPrice);
            // Divides the summed price by the total quantity of all orders. For example, prices of
            // 500 and 300 over quantities of 1000 each give 800 / 2000 = 0.4.
            result.TotalPricePerWeightUnit = result.TotalPrice / productionOrders.Sum(x => x.Quantity);
            // When several orders report a price for the same lot, the value from the first one in
            // sorted order is kept.
            result.LotVisualPriceOnProductByLotId = results
                .SelectMany(x => x.LotVisualPriceOnProductByLotId)
                .GroupBy(x => x.Key)
                .Select(x => new KeyValuePair<int, double?>(x.Key, x.First().Value))
                .ToList();
            result.ProductionOrderReportUnavailableMaterialsResults.AddRange(results.SelectMany(x => x.ProductionOrderReportUnavailableMaterialsResults));
        }
        else
        {
            // The joint solve is the only path that passes the project's lot, material and
            // consolidated material constraints together with the production rules.
            await Optimize(productionOrderProject.IngredientPricelistId, productsById, productionOrdersById, lotsById, productionOrderTemplatesById, productionOrderProject.OptimizationType, originalExternalConstraintsById, nutrientsById, formulaNoRelaxConstraints, absolutePrice: true, productionOrderProject.AllowMultilevel, productionOrders, productionRules, solver, projectFormulaCache, result, sharedState.DeclarationIngredientsByIdByDeclarationSetId, sharedState.DeclarationCategoriesByIdByDeclarationSetId, sharedState.DeclarationSetsById, sharedState.LayoutComponentsById, productionOrderProject.ProductionOrderLotConstraints, productionOrderProject.ProductionOrderMaterialConstraints, productionOrderProject.ProductionOrderConsolidatedMaterialConstraints, productionOrderProject.AllowedDeviation, optimizerSettings, createExtraConstraints);
        }

        return result;
    }

    static List<Lot> GetLots(ProductionOrder productionOrder, Dictionary<int, Lot> allLotsById, ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
    {
        // Item1 of each typed-id pair is collected into a HashSet, so a lot reached through
        // several parent orders is listed once. Archived lots are then removed.
        return GetLotsForTypedIds(ProductionOrderCompositionHelper.DetermineLotAndParentProductionOrderTypedIds(productionOrder, productionOrdersById).Select(_ => _.Item1).ToHashSet(), allLotsById).Where(x => !x.IsArchived).ToList();
    }

    static List<Lot> GetLotsForTypedIds(HashSet<NorrorelTypedId> materialTypedIds, Dictionary<int, Lot> allLotsById)
    {
        // Ids of other domain types, or lot ids missing from the dictionary, are skipped silently
        // rather than raising an error.
        return materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.Lot.Name && allLotsById.ContainsKey(x.Id))
            .Select(x => allLotsById.GetValueForKey(x.Id)).ToList();
    }

    /// <summary>
    /// Sets HasTotalOnSub on the included sub-orders from a boolean basal parameter. When the
    /// parent needs a total on its subs, it also checks that the setup is usable and records any
    /// problem as subModel.Error, returning at the first one.
    /// </summary>
    private void SetTotalOnSub(ProductionOrderCanOptimize productionOrderCanOptimize, SolverSubModel subModel, int? parameterForBasalId)
    {
        if (productionOrderCanOptimize.HasTotalOnSub)
        {
            if (!parameterForBasalId.HasValue)
            {
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNotPossibleNoBasalParameter);
                return;
            }
            else
            {
                productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().ForEach(x =>
                {
                    // A fresh ParameterValue built from the id supplies the domain key for the
                    // lookup. A missing value or a non-bool value yields false.
                    var parameterValue = x.ProductionOrder.ParameterValues.GetByDomainKey(new ParameterValue(parameterForBasalId.Value).DomainKey)?.Value as bool?;

                    x.HasTotalOnSub = parameterValue ?? false;
                });

                // Uses CloneFromId when it is nonzero, so a clone and its source count as one
                // order. Includes that are not ProductionOrderCanOptimize keep whatever
                // HasTotalOnSub they already had.
                var ids = productionOrderCanOptimize.Includes.Where(x => x.HasTotalOnSub).Select(x => x.CloneFromId == 0 ? x.Id : x.CloneFromId).Distinct().ToHashSet();

                if (!ids.Any())
                {
                    subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNotPossibleNoBasal);
                    return;
                }
                else if (productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Any(_ => ids.Contains(_.CloneFromId == 0 ? _.Id : _.CloneFromId) && _.ProductionOrder.BasalQuantity.GetValueOrDefault() == 0))
                {
                    // For example, if two flagged includes have basal quantities of 50 and null,
                    // the null counts as 0 and the whole sub-model fails with this error.
                    subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNotPossibleBasalNoQuantity);
                    return;
                }
            }
        }
        else if (parameterForBasalId.HasValue)
        {
            // Without a total on the subs, the flags are still copied from the parameter, but no
            // basal checks are made.
            productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().ForEach(x =>
            {
                var parameterValue = x.ProductionOrder.ParameterValues.GetByDomainKey(new ParameterValue(parameterForBasalId.Value).DomainKey)?.Value as bool?;

                x.HasTotalOnSub = parameterValue ?? false;
            });
        }
    }
}
