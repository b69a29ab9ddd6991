// Optimize of another generation of ProductionOrdersOptimizer, moved here unchanged from ProductionOrdersOptimizer.cs
// (the first commit's text). It optimises order by order through ProductionOrderCalculationHelper.OptimizeOneProductionOrder
// and is built on members that exist nowhere in the tree (ProductionOrderCalculationHelper, UnavailableMaterialsFormulaCalculationHelper,
// ProductionOrderExternalServiceManager, possibleConstraints, getTotal, GetSupportedByAdditionalNutrientSuggestions,
// ValidateBeforeDisplayOrWriteResult, the ProductionOrderCanOptimize tree members of ProductionOrderCompositionHelper).
// The wrappers in ProductionOrdersOptimizer.cs call the Optimize of ProductionOrdersOptimizer.15.cs, which builds one
// model of all orders with the pieces .2-.9 and .12; this file is left out of the build.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Core.Transfer;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Gateway.Domain;
using Bestmix.Business.ExternalSystemApiServices;
using Bestmix.Business.Helpers.Formula;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Procision.ProductionOrders.Calculation;
using Bestmix.Business.Helpers.Solver;
using Bestmix.Business.Managers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelArguments;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.CalculationRules;
using Bestmix.Domain.Constants;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ExcessiveBlending;
using Bestmix.Domain.Dtos.ExternalSystem;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Expressions;
using Bestmix.Domain.Extensions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Helpers.Formulas;
using Bestmix.Domain.MetaData;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.EquationKeywordParser;
using Bestmix.EquationKeywordParser.Keywords;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public partial class ProductionOrdersOptimizer
{
    private async Task Optimize(ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizeResult, ISolver solver, bool allowMultilevel, List<ProductionOrder> productionOrders, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, IDictionary<int, Product> productsById, IDictionary<int, ProductionOrderTemplate> productionOrderTemplatesById, int? ingredientPricelistId, Dictionary<int, ExternalConstraint> originalExternalConstraintsById, Dictionary<int, Nutrient> nutrientsById, List<ProductionRule> productionRules, MaterialConstraintCollection productionOrderLotConstraints, MaterialConstraintCollection productionOrderMaterialConstraints, ConsolidatedMaterialConstraintCollection productionOrderConsolidatedMaterialConstraints, bool absolutePrice, BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, ProductionOrdersOptimizerSettings optimizerSettings, FormulaCache formulaCache, Dictionary<int, Lot> allLotsById, Dictionary<int, Dictionary<int, DeclarationIngredient>> declarationIngredientsByIdByDeclarationSetId, Dictionary<int, Dictionary<int, DeclarationCategory>> declarationCategoriesByIdByDeclarationSetId, Dictionary<int, DeclarationSet> declarationSetsById, Dictionary<int, LayoutComponent> layoutComponentsById, List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints, Action<SolverModel, SolverSubModel, Dictionary<int, List<SolverColumn>>> createExtraConstraints)
    {
        foreach (var x in productionOrders)
            x.Initialize(_businessServices);

        var sortedProductionOrders = productionOrders;

        // Orders cloned from another order are left out when deciding which project constraints
        // are possible. Only originals can own constraints here.
        var possibleProductionOrders = sortedProductionOrders.Where(_ => !_.ClonedFromProductionOrderGuid.HasValue);

        var possibleLotConstraints = productionOrderLotConstraints == null
            ? null
            : productionOrderLotConstraints.Constraints.Where(c => possibleProductionOrders.Any(po => po.TypedId.CreateTypedIdString(BestmixDomainType.Lot) == c.ConstraintObjectTypedId)).ToList();

        var possibleMaterialConstraints = productionOrderMaterialConstraints == null
            ? null
            : productionOrderMaterialConstraints.Constraints.Where(c => possibleProductionOrders.Any(po => po.TypedId.EqualsWithoutType(new NorrorelTypedId(c.ConstraintObjectTypedId)))).ToList();

        var productionOrderCompositionHelper = new ProductionOrderCompositionHelper(_businessServices);

        var possibleConsolidatedMaterialConstraints = productionOrderConsolidatedMaterialConstraints == null
        ? null
        : productionOrderConsolidatedMaterialConstraints.Constraints.Where(c => possibleProductionOrders.Any(po => productionOrderCompositionHelper.ConsolidatedProductionOrderCompositionMaterials(po, productionOrdersById, allLotsById, productionOrderConsolidatedMaterialConstraints, optimizerSettings.LimitToConsolidatedProductionOrderIds).ProductionOrderCompositionMaterials.Contains(po.TypedId.CreateTypedIdString(BestmixDomainType.ProductionOrder)) && c.ProductionOrderId != po.Id)).ToList();

        // The solution type is decided once for the whole batch from the possible constraints,
        // before any order is optimized.
        var solutionType = possibleConstraints(possibleProductionOrders, possibleMaterialConstraints, possibleLotConstraints, possibleConsolidatedMaterialConstraints);
        
        var availableStockFormulaId = optimizerSettings.ApplicationForType == ApplicationForType.DesktopProductionOrders || optimizerSettings.ApplicationForType == ApplicationForType.WebProductionOrders
            ? _businessServices.ApplicationSettings.ApplyProductionOrderReportUnavailableMaterialsFormulaId
            : null;

        var unavailableMaterialsFormulaCalculationHelper = _businessServices.GetSharedFunctionExecutor<UnavailableMaterialsFormulaCalculationHelper>();

        var processedStockStatus = new Dictionary<int, string>();
        var processedUnavailableMaterials = new Dictionary<int, List<Material>>();

        ProductionOrderCanOptimize productionOrderCanOptimize = null;

        foreach (var po in sortedProductionOrders)
        {
            // Orders without a parameter fall back to the default basal parameter from the
            // breeding settings.
            var parameterForBasalId = po.ParameterId == null
                ? _businessServices.BreedingSettings.DefaultBasalParameterId
                : po.ParameterForBasalId;

            productionOrderCanOptimize = new ProductionOrderCanOptimize { ProductionOrder = po, TypedId = po.TypedId, AllConversionRules = productionRules, UnlimitedAvailable = optimizerSettings.UnlimitedSelfProduction, TemplateId = po.ProductionOrderTemplateId };

            // In self-production mode the tree expands sub-orders that have a quantity constraint
            // on a composition material, that have no template, or whose template has production
            // rules.
            if (optimizerSettings.SelfProduction)
                productionOrderCanOptimize.Includes = productionOrderCompositionHelper.GetProductionOrderCanOptimizeTree(po, productionOrdersById, p => p.ProductionOrderCompositionMaterials.Any(m => possibleMaterialConstraints != null && possibleMaterialConstraints.Any(x => x.ConstraintObjectTypedId.StartsWith(_productionOrderKey) && x.Type == MaterialConstraintType.Quantity && x.ConstraintObjectTypedId == m.Id)) || p.ProductionOrderTemplateId == null || (productionOrderTemplatesById != null && productionOrderTemplatesById.GetValueOrDefault(p.ProductionOrderTemplateId.GetValueOrDefault())?.ProductionRules.Any() == true), allLotsById, optimizerSettings.LimitToConsolidatedProductionOrderIds);

            // Without multilevel the included tree, savings and equation value are cleared, so
            // only this order is optimized.
            if (!allowMultilevel)
            {
                productionOrderCanOptimize.Includes.Clear();
                productionOrderCanOptimize.AllowMultilevel = false;
                productionOrderCanOptimize.Savings = null;
                productionOrderCanOptimize.EquationValue = null;
            }

            var subModel = new SolverSubModel();
            // The basal checks must run before the tree total is computed. Any basal error stops
            // the whole run with no partial results.
            SetTotalOnSub(productionOrderCanOptimize, subModel, parameterForBasalId);
            if (subModel.Error != null)
            {
                productionOrdersOptimizeResult.Token = subModel.Error.Token;
                productionOrdersOptimizeResult.Parameters = subModel.Error.Parameters;
                return;
            }

            productionOrderCanOptimize.TreeTotal = productionOrderCompositionHelper.GetProductionOrderCanOptimizeTreeTotal(productionOrderCanOptimize, allLotsById, optimizerSettings.LimitToConsolidatedProductionOrderIds);

            var inBetweenProductionOrders = productionOrderCompositionHelper.GetRootAndInBetweenProductionOrders(productionOrderCanOptimize, ingredientPricelistId);
            
            // The available-stock formula runs only for desktop or web production orders that have
            // a configured formula id, and only on included orders that need a calculation from
            // unavailable stock.
            if (availableStockFormulaId != null && unavailableMaterialsFormulaCalculationHelper != null)
            {
                var availableStockCanOptimize = productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Where(l => l.NeedsCalculationFromUnavailable)
                    .Select(x => x.ProductionOrder).ToList();

                if (availableStockCanOptimize.Any())
                {
                    var availableStockResult = await unavailableMaterialsFormulaCalculationHelper.RunAvailableStockCalculation(availableStockFormulaId.Value, availableStockCanOptimize, ingredientPricelistId);
                    var errorToken = unavailableMaterialsFormulaCalculationHelper.HandleResult(availableStockResult, availableStockCanOptimize);

                    // A failing stock formula aborts the run and passes the formula id as the
                    // parameter.
                    if (errorToken != null)
                    {
                        productionOrdersOptimizeResult.Token = errorToken;
                        productionOrdersOptimizeResult.Parameters = [availableStockFormulaId.ToString()];
                        return;
                    }
                }
            }

            // Orders with usage taken from unavailable stock are reported with their lots,
            // sub-orders and lot stock. This path is skipped when the root order itself still
            // needs the unavailable-stock calculation, unless consolidated ids are limited.
            if (optimizerSettings.LimitToConsolidatedProductionOrderIds || !productionOrderCanOptimize.NeedsCalculationFromUnavailable)
            {
                foreach (var productionOrderUnavailableMaterialsResult in productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Where(_ => _.UsageFromUnavailable > 0))
                {
                    var reportUnavailableMaterialsResult = new ProductionOrderReportUnavailableMaterialsResult(productionOrderUnavailableMaterialsResult.ProductionOrder);
                    var materials = productionOrderCompositionHelper.ProductionOrderCompositionMaterials(productionOrderUnavailableMaterialsResult.ProductionOrder, productionOrdersById, allLotsById);

                    var lots = GetLotsForTypedIds(materials.Lots.ToHashSet(), allLotsById);

                    reportUnavailableMaterialsResult.SetUnavailableMaterial(typedIds: materials.Lots.Cast<object>().Concat(materials.ProductionOrders).ToList(), unavailableMaterialsFormulaCalculationHelper.GetStockForLots(lots), productionOrderUnavailableMaterialsResult.UsageFromUnavailable);
                    productionOrdersOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(reportUnavailableMaterialsResult);
                }
            }
            else if (availableStockFormulaId != null && _businessServices.GetSharedFunctionExecutor<UnavailableMaterialsFormulaCalculationHelper>().HandleToken(processedStockStatus, processedUnavailableMaterials, productionOrderCanOptimize, productionOrdersById, productsById, declarationSetId: null, ingredientPricelistId: ingredientPricelistId, formulaCache, allLotsById, errorTokenFormat: "{0} {1}") is { } token)
            {
                productionOrdersOptimizeResult.Token = token;
                return;
            }

            // The quantity must reach the minimal lot weight from settings, which is 1 by default.
            if (productionOrderCanOptimize.ProductionOrder.Quantity < _minimalUsage)
            {
                productionOrdersOptimizeResult.Token = new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeNotPossibleMinimalUsage,
                    po.Name,
                    $"{_minimalUsage}{_businessServices.ApplicationSettings.WeightUnitName}");
                return;
            }

            var totalSum = productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Sum(getTotal);

            // Parts must add up to exactly 1 after rounding to 10 decimals, so floating noise such
            // as 0.99999999999 passes while 0.999 fails. The unrounded sum is shown to the user
            // with 10 decimals.
            if (Math.Round(totalSum, 10) != 1)
            {
                productionOrdersOptimizeResult.Token = new TokenWithParameters(
                  BestmixToken.ErrMsg_OptimizeNotPossibleTotalNot100,
                  po.Name,
                  totalSum.ToStringWithDecimals(10, _businessServices.ApplicationSettings.DecimalDigitsOnScreen));
                return;
            }

            //  PUT PRODUCTIONORDERREFERENCE with own typedid as prefix to materials and lots in ProductionOrderMaterialConstraints and ProductionOrderLotConstraints
            if (productionOrderLotConstraints != null)
                productionOrderLotConstraints.Constraints.ForEach(x => x.CombinationObjectTypedId = $"|{nameof(ProductionOrder)}|{po.TypedId}|");

            if (productionOrderMaterialConstraints != null)
                productionOrderMaterialConstraints.Constraints.ForEach(x => x.CombinationObjectTypedId = $"|{nameof(ProductionOrder)}|{po.TypedId}|");

            if (productionOrderConsolidatedMaterialConstraints != null)
                productionOrderConsolidatedMaterialConstraints.Constraints.ForEach(x => x.CombinationObjectTypedId = $"|{nameof(ProductionOrder)}|{po.TypedId}|");

            // Lot constraints with no object id, or one that points to this order or its lot form,
            // apply only to this order.
            var productionOrderLotConstraintCollection = new MaterialConstraintCollection(productionOrderLotConstraints?.Constraints.Where(_ => _.ConstraintObjectTypedId == null || _.ConstraintObjectTypedId == productionOrderCanOptimize.TypedId || _.ConstraintObjectTypedId == productionOrderCanOptimize.TypedId.ToLot())); //  PRODUCTIONORDERLOTCONSTRAINT && PRODUCTIONORDERMATERIALCONSTRAINT with empty ConstraintObjectTypedId should only apply to the production order itself
            // Material constraints are picked for every included node and for the order itself, so
            // a constraint on a sub-order also reaches its parent's model.
            var productionOrderMaterialConstraintCollection = new MaterialConstraintCollection(productionOrderCanOptimize.Includes.SelectMany(x => productionOrderMaterialConstraints?.Constraints.Where(c => c.ConstraintObjectTypedId == x.TypedId) ?? [])
                .Concat(productionOrderMaterialConstraints?.Constraints.Where(_ => _.ConstraintObjectTypedId == productionOrderCanOptimize.TypedId) ?? [])); //  PRODUCTIONORDERLOTCONSTRAINT && PRODUCTIONORDERMATERIALCONSTRAINT that apply to lots and productionorders should apply here

            // Consolidated constraints owned by this same order (same ProductionOrderId) are left
            // out. Only those coming from other orders' consolidated materials apply.
            var productionOrderConsolidatedMaterialConstraintCollection = new ConsolidatedMaterialConstraintCollection(productionOrderCompositionHelper.ConsolidatedProductionOrderCompositionMaterials(po, productionOrdersById, allLotsById, productionOrderConsolidatedMaterialConstraints, optimizerSettings.LimitToConsolidatedProductionOrderIds).ProductionOrderCompositionMaterials.SelectMany(x => productionOrderConsolidatedMaterialConstraints?.Constraints.Where(c => c.CombinationObjectTypedId == x && c.ProductionOrderId != po.Id) ?? []));

            // External constraints come first, then lot, material and consolidated constraints are
            // added or updated on top of them. The result is scoped to the typed ids of the
            // included production orders.
            var constraintCollection = new MaterialConstraintCollection(originalExternalConstraintsById.Values.ToList()
                                        .AddOrUpdateMaterialConstraintsAndCombinationObjects(productionOrderLotConstraintCollection.Constraints, productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Select(_ => _.TypedId).ToArray())
                                        .AddOrUpdateMaterialConstraintsAndCombinationObjects(productionOrderMaterialConstraintCollection.Constraints, productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Select(_ => _.TypedId).ToArray())
                                        .AddOrUpdateConsolidatedMaterialConstraints(productionOrderConsolidatedMaterialConstraintCollection.Constraints, productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Select(_ => _.TypedId).ToArray()));

            var optimizeResult = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().OptimizeOneProductionOrder(solver, productionOrderCanOptimize, ingredientPricelistId, constraintCollection, nutrientsById, false, solutionType, absolutePrice, inBetweenProductionOrders, allowedDeviation, optimizerSettings.OptimizerSolutionThreshold, optimizerSettings.UnlimitedSelfProduction);
            // Additional nutrient suggestions are only looked at when nutrients are loaded.
            optimizeResult = !nutrientsById.Any() ? optimizeResult : GetSupportedByAdditionalNutrientSuggestions(optimizeResult);

            // Second attempt after an infeasible result: relaxed (true), LowestPossible solution
            // type, no absolute price and no in-between orders. Only if this also fails is the
            // order reported as infeasible.
            if (optimizeResult.Status == "Infeasible")
                optimizeResult = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().OptimizeOneProductionOrder(solver, productionOrderCanOptimize, ingredientPricelistId, constraintCollection, nutrientsById, true, Domain.Enums.SolutionType.LowestPossible, false, null, allowedDeviation, optimizerSettings.OptimizerSolutionThreshold, optimizerSettings.UnlimitedSelfProduction);

            // Any non-optimal status, including a relaxed run that stays infeasible, first records
            // results that sit at their lower bound. This happens before the error token is set
            // below.
            if (optimizeResult.Status != "Optimal")
                productionOrderCanOptimize.SetProductionOrdersOptimizationResultIfEqualToLowerBound();

            // Still infeasible after the relaxed retry means the ordered min/max limits cannot be
            // met, so the whole run stops at this order.
            if (optimizeResult.Status == "Infeasible")
            {
                productionOrdersOptimizeResult.Token = new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeNotPossibleOrderedMinMaxLimit,
                    po.Name,
                    productsById.GetValue(po.ProductId).Name);

                return;
            }

            // Other non-optimal statuses report the lots, ingredient groups and material groups
            // involved, plus any unsupported nutrient requirements on a new line. An empty or null
            // list gives an empty fourth parameter.
            if (optimizeResult.Status != "Optimal")
            {
                productionOrdersOptimizeResult.Token = new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeNotPossibleOptimizationRules,
                    po.Name,
                    productsById.GetValue(po.ProductId).Name);

                var materialConstraints = productionOrderCompositionHelper.CanOptimizeCompositionMaterials(productionOrderCanOptimize);

                productionOrdersOptimizeResult.Parameters =
                [
                    string.Join(", ", materialConstraints.Lots.Select(x => x.Name)),
                    string.Join(", ", materialConstraints.Ingredientgroups.Select(x => x.Name)),
                    string.Join(", ", materialConstraints.MaterialGroups.Select(x => x.Name)),
                    optimizeResult.NutrientRequirementsUnsupportedByAvailableNutrients switch
                    {
                        null or { Count: 0 } => "",
                        _ => $"{Environment.NewLine}{optimizeResult.NutrientRequirementsUnsupportedByAvailableNutrients.QuoteJoin()}",
                    }
                ];
                return;
            }
            // The preload cache is cleared only after an optimal result, before lot prices are
            // read.
            _businessServices.BestmixContext.PreloadManager.ClearPreloadCache();

            // A lot already present from an earlier order keeps its first visual price.
            foreach (var material in GetLots(po, allLotsById, productionOrdersById))
            {
                var idx = material.TypedId.Id;
                if (!productionOrdersOptimizeResult.LotVisualPriceOnProductByLotId.Exists(kvp => kvp.Key == idx))
                    productionOrdersOptimizeResult.LotVisualPriceOnProductByLotId.Add(new KeyValuePair<int, double?>(idx, material.PriceOnProduct));
            }
        }

        // This and the later steps use the object of the last order in the loop.
        var existColumnForProductionOrderCanOptimize = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().ExistColumnForProductionOrder(productionOrderCanOptimize, false);

        if (!existColumnForProductionOrderCanOptimize)
        {
            productionOrdersOptimizeResult.Token = new TokenWithParameters(
                BestmixToken.ErrMsg_OptimizeNotPossibleMinimalUsage,
                productionOrderCanOptimize.ProductionOrder.Name,
                 $"{_minimalUsage}{_businessServices.ApplicationSettings.WeightUnitName}");

            return;
        }

        // The external service receives all orders, but uses the recipe of the first order that
        // has one. If no order has a recipe, the call is skipped.
        if (_businessServices.ApplicationSettings.UseProductionOrderExternalService)
        {
            var productionOrderWithRecipeId = productionOrders.FirstOrDefault(_ => _.RecipeId != null);

            if (productionOrderWithRecipeId != null)
            {
                var productionOrderErrorToken = await _businessServices.ManagerFactory.GetManager<ProductionOrderExternalServiceManager>().UpdateProductionOrder(productionOrders, productionOrderWithRecipeId.RecipeId.Value, productsById);

                if (productionOrderErrorToken != null)
                {
                    productionOrdersOptimizeResult.Token = productionOrderErrorToken;
                    return;
                }
            }
        }


        // Validation runs after the external update and before any results are built or written. A
        // token here discards those results.
        var validationResult = await ValidateBeforeDisplayOrWriteResult(productionOrdersById, productsById, nutrientsById, productionOrderCanOptimize, ingredientPricelistId, unavailableMaterialsFormulaCalculationHelper, availableStockFormulaId.ToString());

        if (validationResult != null)
        {
            productionOrdersOptimizeResult.Token = validationResult;
            return;
        }

        var productionOrderOptimizationResults = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().GetProductionOrderOptimizationResults(productionOrderCanOptimize, productionOrdersById, productsById, productionOrderTemplatesById, declarationIngredientsByIdByDeclarationSetId, declarationCategoriesByIdByDeclarationSetId, declarationSetsById, layoutComponentsById);

        productionOrdersOptimizeResult.ProductionOrderOptimizationResults = productionOrderOptimizationResults;
        // Totals come from the last processed order's savings and equation values, and are null
        // when multilevel is off.
        productionOrdersOptimizeResult.TotalPrice = productionOrderCanOptimize.Savings?.Value;
        productionOrdersOptimizeResult.ObjectiveValue = productionOrderCanOptimize.EquationValue?.Value;
        productionOrdersOptimizeResult.TotalPricePerWeightUnit = productionOrderCanOptimize.VisualSavings?.Value;
        productionOrdersOptimizeResult.BestmixToken = BestmixToken.InfoMsg_ProductionOrdersOptimizedSuccessful;
    }
}
