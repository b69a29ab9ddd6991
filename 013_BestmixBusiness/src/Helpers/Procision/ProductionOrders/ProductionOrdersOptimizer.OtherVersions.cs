// Optimize of another generation of ProductionOrdersOptimizer, moved here unchanged from ProductionOrdersOptimizer.cs
// (the first commit's text). It optimises order by order through ProductionOrderCalculationHelper.OptimizeOneProductionOrder
// and is built on members that exist nowhere in the tree (ProductionOrderCalculationHelper, UnavailableMaterialsFormulaCalculationHelper,
// ProductionOrderExternalServiceManager, possibleConstraints, getTotal, GetSupportedByAdditionalNutrientSuggestions,
// ValidateBeforeDisplayOrWriteResult, the ProductionOrderCanOptimize tree members of ProductionOrderCompositionHelper).
// The wrappers in ProductionOrdersOptimizer.cs call the Optimize of ProductionOrdersOptimizer.Optimize.cs (their first-commit text is at the end), which builds one
// model of all orders with the pieces .QuantityConstraints, .ProductionOrderRules, .MaterialConstraints,
// .CapacityStepConstraints, .ConsecutiveExhaustiveLots, .FifoFefoConstraints, .StorageBinOutloading, .SolutionBinOutloading
// and .ApplySteps. Further down: the first commit's CreateProductionMinimumConstraints (.MaterialConstraints) and
// Create_FIFO_FEFO_Constraints (.FifoFefoConstraints), whose built bodies differ. This file is left out of the build.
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
    /// <summary>
    /// Optimizes the orders one after another in list order. Each order gets its own
    /// ProductionOrderCanOptimize tree, availability and sanity checks, constraints scoped to that
    /// order, and a solve through OptimizeOneProductionOrder, with a LowestPossible retry when the
    /// first solve is infeasible. Every failure writes a Token, and sometimes Parameters, into the
    /// result and returns at once, so later orders are never reached. After the loop, the column
    /// check, external service call, validation and result building all use the object built for
    /// the last order.
    /// </summary>
    private async Task Optimize(ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizeResult, ISolver solver, bool allowMultilevel, List<ProductionOrder> productionOrders, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, IDictionary<int, Product> productsById, IDictionary<int, ProductionOrderTemplate> productionOrderTemplatesById, int? ingredientPricelistId, Dictionary<int, ExternalConstraint> originalExternalConstraintsById, Dictionary<int, Nutrient> nutrientsById, List<ProductionRule> productionRules, MaterialConstraintCollection productionOrderLotConstraints, MaterialConstraintCollection productionOrderMaterialConstraints, ConsolidatedMaterialConstraintCollection productionOrderConsolidatedMaterialConstraints, bool absolutePrice, BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, ProductionOrdersOptimizerSettings optimizerSettings, FormulaCache formulaCache, Dictionary<int, Lot> allLotsById, Dictionary<int, Dictionary<int, DeclarationIngredient>> declarationIngredientsByIdByDeclarationSetId, Dictionary<int, Dictionary<int, DeclarationCategory>> declarationCategoriesByIdByDeclarationSetId, Dictionary<int, DeclarationSet> declarationSetsById, Dictionary<int, LayoutComponent> layoutComponentsById, List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints, Action<SolverModel, SolverSubModel, Dictionary<int, List<SolverColumn>>> createExtraConstraints)
    {
        // Initialize runs on every order, including cloned ones, before any filtering.
        foreach (var x in productionOrders)
            x.Initialize(_businessServices);

        // The list is used in the order it arrives; the project wrapper sorts it by sorting method
        // before calling.
        var sortedProductionOrders = productionOrders;

        // Cloned orders are excluded only from the constraint matching below; the main loop still
        // walks every order. The query is lazy, so each Any below enumerates it again.
        var possibleProductionOrders = sortedProductionOrders.Where(_ => !_.ClonedFromProductionOrderGuid.HasValue);

        // A lot constraint is kept when its ConstraintObjectTypedId equals some possible order's
        // typed id rendered as a Lot typed-id string; a null collection stays null.
        var possibleLotConstraints = productionOrderLotConstraints == null
            ? null
            : productionOrderLotConstraints.Constraints.Where(c => possibleProductionOrders.Any(po => po.TypedId.CreateTypedIdString(BestmixDomainType.Lot) == c.ConstraintObjectTypedId)).ToList();

        // Material constraints are matched with EqualsWithoutType, so the type part of the typed
        // id is ignored.
        var possibleMaterialConstraints = productionOrderMaterialConstraints == null
            ? null
            : productionOrderMaterialConstraints.Constraints.Where(c => possibleProductionOrders.Any(po => po.TypedId.EqualsWithoutType(new NorrorelTypedId(c.ConstraintObjectTypedId)))).ToList();

        var productionOrderCompositionHelper = new ProductionOrderCompositionHelper(_businessServices);

        // A consolidated constraint is kept when some possible order's consolidated composition
        // contains that order's own ProductionOrder typed-id string and the constraint belongs to
        // a different order. The composition is recomputed for each constraint and order pair.
        var possibleConsolidatedMaterialConstraints = productionOrderConsolidatedMaterialConstraints == null
        ? null
        : productionOrderConsolidatedMaterialConstraints.Constraints.Where(c => possibleProductionOrders.Any(po => productionOrderCompositionHelper.ConsolidatedProductionOrderCompositionMaterials(po, productionOrdersById, allLotsById, productionOrderConsolidatedMaterialConstraints, optimizerSettings.LimitToConsolidatedProductionOrderIds).ProductionOrderCompositionMaterials.Contains(po.TypedId.CreateTypedIdString(BestmixDomainType.ProductionOrder)) && c.ProductionOrderId != po.Id)).ToList();

        // The filtered sets decide the solution type used by the first solve; the infeasible retry
        // always uses LowestPossible instead.
        var solutionType = possibleConstraints(possibleProductionOrders, possibleMaterialConstraints, possibleLotConstraints, possibleConsolidatedMaterialConstraints);
        
        // The availability formula id is set only for desktop or web production-order
        // applications; when it is null, both availability steps in the loop are skipped.
        var availableStockFormulaId = optimizerSettings.ApplicationForType == ApplicationForType.DesktopProductionOrders || optimizerSettings.ApplicationForType == ApplicationForType.WebProductionOrders
            ? _businessServices.ApplicationSettings.ApplyProductionOrderReportUnavailableMaterialsFormulaId
            : null;

        var unavailableMaterialsFormulaCalculationHelper = _businessServices.GetSharedFunctionExecutor<UnavailableMaterialsFormulaCalculationHelper>();

        // These maps are created once and passed to every HandleToken call, so their contents
        // persist across the orders of the loop.
        var processedStockStatus = new Dictionary<int, string>();
        var processedUnavailableMaterials = new Dictionary<int, List<Material>>();

        // Declared outside the loop because the steps after it work on the object built for the
        // last order.
        ProductionOrderCanOptimize productionOrderCanOptimize = null;

        foreach (var po in sortedProductionOrders)
        {
            // The order's ParameterForBasalId is used only when its ParameterId is set; otherwise
            // the breeding settings' default basal parameter applies.
            var parameterForBasalId = po.ParameterId == null
                ? _businessServices.BreedingSettings.DefaultBasalParameterId
                : po.ParameterForBasalId;

            productionOrderCanOptimize = new ProductionOrderCanOptimize { ProductionOrder = po, TypedId = po.TypedId, AllConversionRules = productionRules, UnlimitedAvailable = optimizerSettings.UnlimitedSelfProduction, TemplateId = po.ProductionOrderTemplateId };

            // The tree is built only with SelfProduction. The predicate accepts an order that has
            // no template, whose template has production rules, or whose composition materials
            // carry a Quantity constraint with an object id starting with the production-order
            // key.
            if (optimizerSettings.SelfProduction)
                productionOrderCanOptimize.Includes = productionOrderCompositionHelper.GetProductionOrderCanOptimizeTree(po, productionOrdersById, p => p.ProductionOrderCompositionMaterials.Any(m => possibleMaterialConstraints != null && possibleMaterialConstraints.Any(x => x.ConstraintObjectTypedId.StartsWith(_productionOrderKey) && x.Type == MaterialConstraintType.Quantity && x.ConstraintObjectTypedId == m.Id)) || p.ProductionOrderTemplateId == null || (productionOrderTemplatesById != null && productionOrderTemplatesById.GetValueOrDefault(p.ProductionOrderTemplateId.GetValueOrDefault())?.ProductionRules.Any() == true), allLotsById, optimizerSettings.LimitToConsolidatedProductionOrderIds);

            // Without multilevel, the includes are emptied and Savings and EquationValue reset, so
            // the solve and the checks below see the order alone.
            if (!allowMultilevel)
            {
                productionOrderCanOptimize.Includes.Clear();
                productionOrderCanOptimize.AllowMultilevel = false;
                productionOrderCanOptimize.Savings = null;
                productionOrderCanOptimize.EquationValue = null;
            }

            // The sub-model serves only to report errors from SetTotalOnSub; an error copies its
            // token and parameters into the result and stops the whole run.
            var subModel = new SolverSubModel();
            SetTotalOnSub(productionOrderCanOptimize, subModel, parameterForBasalId);
            if (subModel.Error != null)
            {
                productionOrdersOptimizeResult.Token = subModel.Error.Token;
                productionOrdersOptimizeResult.Parameters = subModel.Error.Parameters;
                return;
            }

            productionOrderCanOptimize.TreeTotal = productionOrderCompositionHelper.GetProductionOrderCanOptimizeTreeTotal(productionOrderCanOptimize, allLotsById, optimizerSettings.LimitToConsolidatedProductionOrderIds);

            var inBetweenProductionOrders = productionOrderCompositionHelper.GetRootAndInBetweenProductionOrders(productionOrderCanOptimize, ingredientPricelistId);
            
            if (availableStockFormulaId != null && unavailableMaterialsFormulaCalculationHelper != null)
            {
                // Only includes flagged NeedsCalculationFromUnavailable go through the
                // available-stock formula. A non-null token from HandleResult aborts the run, with
                // the formula id as its only parameter.
                var availableStockCanOptimize = productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Where(l => l.NeedsCalculationFromUnavailable)
                    .Select(x => x.ProductionOrder).ToList();

                if (availableStockCanOptimize.Any())
                {
                    var availableStockResult = await unavailableMaterialsFormulaCalculationHelper.RunAvailableStockCalculation(availableStockFormulaId.Value, availableStockCanOptimize, ingredientPricelistId);
                    var errorToken = unavailableMaterialsFormulaCalculationHelper.HandleResult(availableStockResult, availableStockCanOptimize);

                    if (errorToken != null)
                    {
                        productionOrdersOptimizeResult.Token = errorToken;
                        productionOrdersOptimizeResult.Parameters = [availableStockFormulaId.ToString()];
                        return;
                    }
                }
            }

            // When limited to consolidated orders, or when the root itself needs no calculation
            // from unavailable stock, each include with UsageFromUnavailable above 0 gets a report
            // listing its lots and production orders and the stock of those lots. Otherwise
            // HandleToken may return a token that aborts.
            if (optimizerSettings.LimitToConsolidatedProductionOrderIds || !productionOrderCanOptimize.NeedsCalculationFromUnavailable)
            {
                foreach (var productionOrderUnavailableMaterialsResult in productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Where(_ => _.UsageFromUnavailable > 0))
                {
                    var reportUnavailableMaterialsResult = new ProductionOrderReportUnavailableMaterialsResult(productionOrderUnavailableMaterialsResult.ProductionOrder);
                    var materials = productionOrderCompositionHelper.ProductionOrderCompositionMaterials(productionOrderUnavailableMaterialsResult.ProductionOrder, productionOrdersById, allLotsById);

                    // Only the composition's lot typed ids are resolved to Lot objects, because
                    // the stock figure comes from lots alone.
                    var lots = GetLotsForTypedIds(materials.Lots.ToHashSet(), allLotsById);

                    reportUnavailableMaterialsResult.SetUnavailableMaterial(typedIds: materials.Lots.Cast<object>().Concat(materials.ProductionOrders).ToList(), unavailableMaterialsFormulaCalculationHelper.GetStockForLots(lots), productionOrderUnavailableMaterialsResult.UsageFromUnavailable);
                    productionOrdersOptimizeResult.ProductionOrderReportUnavailableMaterialsResults.Add(reportUnavailableMaterialsResult);
                }
            }
            else if (availableStockFormulaId != null && _businessServices.GetSharedFunctionExecutor<UnavailableMaterialsFormulaCalculationHelper>().HandleToken(processedStockStatus, processedUnavailableMaterials, productionOrderCanOptimize, productionOrdersById, productsById, declarationSetId: null, ingredientPricelistId: ingredientPricelistId, formulaCache, allLotsById, errorTokenFormat: "{0} {1}") is { } token)
            {
                // The token is formatted with the "{0} {1}" pattern passed in and is returned
                // without parameters.
                productionOrdersOptimizeResult.Token = token;
                return;
            }

            // An order below the minimal usage aborts with its name and the minimum followed by
            // the weight unit; for example, a minimum of 5 with unit kg gives the parameter "5kg".
            if (productionOrderCanOptimize.ProductionOrder.Quantity < _minimalUsage)
            {
                productionOrdersOptimizeResult.Token = new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeNotPossibleMinimalUsage,
                    po.Name,
                    $"{_minimalUsage}{_businessServices.ApplicationSettings.WeightUnitName}");
                return;
            }

            // Include shares must add up to exactly 1 after rounding to 10 decimals: 0.3 and 0.7
            // pass, while 0.3 and 0.6 give 0.9 and abort with that sum as a parameter.
            var totalSum = productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Sum(getTotal);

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

            // Every constraint in the project-wide collections is overwritten with the current
            // order's pipe-wrapped typed id, so each pass replaces the previous order's value.
            if (productionOrderMaterialConstraints != null)
                productionOrderMaterialConstraints.Constraints.ForEach(x => x.CombinationObjectTypedId = $"|{nameof(ProductionOrder)}|{po.TypedId}|");

            if (productionOrderConsolidatedMaterialConstraints != null)
                productionOrderConsolidatedMaterialConstraints.Constraints.ForEach(x => x.CombinationObjectTypedId = $"|{nameof(ProductionOrder)}|{po.TypedId}|");

            var productionOrderLotConstraintCollection = new MaterialConstraintCollection(productionOrderLotConstraints?.Constraints.Where(_ => _.ConstraintObjectTypedId == null || _.ConstraintObjectTypedId == productionOrderCanOptimize.TypedId || _.ConstraintObjectTypedId == productionOrderCanOptimize.TypedId.ToLot())); //  PRODUCTIONORDERLOTCONSTRAINT && PRODUCTIONORDERMATERIALCONSTRAINT with empty ConstraintObjectTypedId should only apply to the production order itself
            // Material constraints are gathered for each include's typed id plus the order's own;
            // the ?? [] turns a null project collection into an empty sequence.
            var productionOrderMaterialConstraintCollection = new MaterialConstraintCollection(productionOrderCanOptimize.Includes.SelectMany(x => productionOrderMaterialConstraints?.Constraints.Where(c => c.ConstraintObjectTypedId == x.TypedId) ?? [])
                .Concat(productionOrderMaterialConstraints?.Constraints.Where(_ => _.ConstraintObjectTypedId == productionOrderCanOptimize.TypedId) ?? [])); //  PRODUCTIONORDERLOTCONSTRAINT && PRODUCTIONORDERMATERIALCONSTRAINT that apply to lots and productionorders should apply here

            // Picks consolidated constraints whose CombinationObjectTypedId equals a typed-id
            // string in this order's consolidated composition and that belong to other orders.
            // That field was just overwritten above for every constraint.
            var productionOrderConsolidatedMaterialConstraintCollection = new ConsolidatedMaterialConstraintCollection(productionOrderCompositionHelper.ConsolidatedProductionOrderCompositionMaterials(po, productionOrdersById, allLotsById, productionOrderConsolidatedMaterialConstraints, optimizerSettings.LimitToConsolidatedProductionOrderIds).ProductionOrderCompositionMaterials.SelectMany(x => productionOrderConsolidatedMaterialConstraints?.Constraints.Where(c => c.CombinationObjectTypedId == x && c.ProductionOrderId != po.Id) ?? []));

            // Starts from the external constraints and folds in lot, material and consolidated
            // constraints in that order, each together with the typed ids of the
            // ProductionOrderCanOptimize includes.
            var constraintCollection = new MaterialConstraintCollection(originalExternalConstraintsById.Values.ToList()
                                        .AddOrUpdateMaterialConstraintsAndCombinationObjects(productionOrderLotConstraintCollection.Constraints, productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Select(_ => _.TypedId).ToArray())
                                        .AddOrUpdateMaterialConstraintsAndCombinationObjects(productionOrderMaterialConstraintCollection.Constraints, productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Select(_ => _.TypedId).ToArray())
                                        .AddOrUpdateConsolidatedMaterialConstraints(productionOrderConsolidatedMaterialConstraintCollection.Constraints, productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Select(_ => _.TypedId).ToArray()));

            var optimizeResult = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().OptimizeOneProductionOrder(solver, productionOrderCanOptimize, ingredientPricelistId, constraintCollection, nutrientsById, false, solutionType, absolutePrice, inBetweenProductionOrders, allowedDeviation, optimizerSettings.OptimizerSolutionThreshold, optimizerSettings.UnlimitedSelfProduction);
            // The additional-nutrient suggestion step runs only when nutrients are present.
            optimizeResult = !nutrientsById.Any() ? optimizeResult : GetSupportedByAdditionalNutrientSuggestions(optimizeResult);

            // Statuses are compared as exact strings. An infeasible first solve is repeated with
            // the true flag, LowestPossible, absolutePrice false and no in-between orders.
            if (optimizeResult.Status == "Infeasible")
                optimizeResult = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().OptimizeOneProductionOrder(solver, productionOrderCanOptimize, ingredientPricelistId, constraintCollection, nutrientsById, true, Domain.Enums.SolutionType.LowestPossible, false, null, allowedDeviation, optimizerSettings.OptimizerSolutionThreshold, optimizerSettings.UnlimitedSelfProduction);

            // Any status other than Optimal after the retry first runs
            // SetProductionOrdersOptimizationResultIfEqualToLowerBound, then the error branches
            // below report it.
            if (optimizeResult.Status != "Optimal")
                productionOrderCanOptimize.SetProductionOrdersOptimizationResultIfEqualToLowerBound();

            // Still infeasible after the retry: the token names the order and its product, looked
            // up by ProductId.
            if (optimizeResult.Status == "Infeasible")
            {
                productionOrdersOptimizeResult.Token = new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeNotPossibleOrderedMinMaxLimit,
                    po.Name,
                    productsById.GetValue(po.ProductId).Name);

                return;
            }

            // The other non-optimal outcomes get four parameters: lot names, ingredient group
            // names, material group names, and the unsupported nutrient requirements on a new
            // line, or an empty string when there are none.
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
            // The preload cache is cleared after each successful order, before that order's lot
            // prices are read.
            _businessServices.BestmixContext.PreloadManager.ClearPreloadCache();

            // The first price wins: a lot id is added only when absent, so a lot shared by two
            // orders keeps the price from the earlier order.
            foreach (var material in GetLots(po, allLotsById, productionOrdersById))
            {
                var idx = material.TypedId.Id;
                if (!productionOrdersOptimizeResult.LotVisualPriceOnProductByLotId.Exists(kvp => kvp.Key == idx))
                    productionOrdersOptimizeResult.LotVisualPriceOnProductByLotId.Add(new KeyValuePair<int, double?>(idx, material.PriceOnProduct));
            }
        }

        // Only the last order's object is checked, and a missing column is reported as a
        // minimal-usage error for that order.
        var existColumnForProductionOrderCanOptimize = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().ExistColumnForProductionOrder(productionOrderCanOptimize, false);

        if (!existColumnForProductionOrderCanOptimize)
        {
            productionOrdersOptimizeResult.Token = new TokenWithParameters(
                BestmixToken.ErrMsg_OptimizeNotPossibleMinimalUsage,
                productionOrderCanOptimize.ProductionOrder.Name,
                 $"{_minimalUsage}{_businessServices.ApplicationSettings.WeightUnitName}");

            return;
        }

        // Only the first order with a RecipeId supplies the recipe id, but all orders are sent; a
        // returned token aborts before validation.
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


        // Validation runs once for the last order's tree; a non-null token replaces the result and
        // skips result building.
        var validationResult = await ValidateBeforeDisplayOrWriteResult(productionOrdersById, productsById, nutrientsById, productionOrderCanOptimize, ingredientPricelistId, unavailableMaterialsFormulaCalculationHelper, availableStockFormulaId.ToString());

        if (validationResult != null)
        {
            productionOrdersOptimizeResult.Token = validationResult;
            return;
        }

        // Results come from the last order's tree. Savings, EquationValue and VisualSavings become
        // TotalPrice, ObjectiveValue and TotalPricePerWeightUnit, and the success token is set
        // only when no earlier step returned.
        var productionOrderOptimizationResults = _businessServices.GetSharedFunctionExecutor<ProductionOrderCalculationHelper>().GetProductionOrderOptimizationResults(productionOrderCanOptimize, productionOrdersById, productsById, productionOrderTemplatesById, declarationIngredientsByIdByDeclarationSetId, declarationCategoriesByIdByDeclarationSetId, declarationSetsById, layoutComponentsById);

        productionOrdersOptimizeResult.ProductionOrderOptimizationResults = productionOrderOptimizationResults;
        productionOrdersOptimizeResult.TotalPrice = productionOrderCanOptimize.Savings?.Value;
        productionOrdersOptimizeResult.ObjectiveValue = productionOrderCanOptimize.EquationValue?.Value;
        productionOrdersOptimizeResult.TotalPricePerWeightUnit = productionOrderCanOptimize.VisualSavings?.Value;
        productionOrdersOptimizeResult.BestmixToken = BestmixToken.InfoMsg_ProductionOrdersOptimizedSuccessful;
    }
}

// CreateProductionMinimumConstraints as the first commit's ProductionOrdersOptimizer.MaterialConstraints.cs has it (the built piece holds a
// shorter body through Optimizer.ApplyProductionMinimum): built on a solver API that exists nowhere in the tree
// (SolverModel.ConstraintParameters/SetAndConstraints.TestFactor, Optimizer.SetVariable, LinearProgram.SetCategory,
// LinearProgramItemType, ProductionOrderCanOptimize.GetMinMaxLowerUpperLimitFlag, MaterialConstraint.MaterialConstraintValuesIngredient,
// Lot.Barcodes). Kept here unchanged.
public partial class ProductionOrdersOptimizer
{
    /// <summary>
    /// For the order and each of its uncloned includes, takes every used material constraint with
    /// ProductionMinimum above 0 and adds a variable through optimizer.SetVariable. For
    /// AmountRecipe constraints it also tags the matching solver columns as
    /// NumeratorConstraintRecipeRestriction. Ingredient constraints are handled only when the
    /// minimum is positive infinity.
    /// </summary>
    private void CreateProductionMinimumConstraints(SolverModel model, SolverSubModel subModel,
        List<SolverColumn> solverColumns, Optimizer optimizer, ProductionOrderCanOptimize productionOrderCanOptimize,
        List<Lot> lots, Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper,
        string productionParameterConstraintsInIncludeName)
    {
        // The root is appended after its includes, OfType drops includes that are not
        // ProductionOrderCanOptimize, and clones (CloneFromId not 0) are left out.
        foreach (var productionOrderCanOptimizeCurrent in
                 productionOrderCanOptimize.Includes.Append(productionOrderCanOptimize).OfType<ProductionOrderCanOptimize>().Where(x => x.CloneFromId == 0).ToList())
        {
            // Only an include, never the root, is relative, and only when the
            // parameter-constraints name is InclPOProductBatchWeight.
            var relative = productionOrderCanOptimizeCurrent != productionOrderCanOptimize && productionParameterConstraintsInIncludeName == BestmixProductionParameterConstraintsInInclude.InclPOProductBatchWeight.Name;
            // The root uses all columns; a relative include uses columns whose lot's
            // ProductionOrderInputId equals the root's id, and a non-relative include uses the
            // rest. Single throws unless each column is a LotCode column matching exactly one lot.
            var solverColumnsCurrent = productionOrderCanOptimizeCurrent == productionOrderCanOptimize
                ? solverColumns
                : relative
                    ? solverColumns.Where(x => lots.Single(y => x.CodeType == BestmixSolverColumnCodeType.LotCode.Name && y.LotCode == x.Code).ProductionOrderInputId == productionOrderCanOptimize.Id).ToList()
                    : solverColumns.Where(x => lots.Single(y => x.CodeType == BestmixSolverColumnCodeType.LotCode.Name && y.LotCode == x.Code).ProductionOrderInputId != productionOrderCanOptimize.Id).ToList();
            productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.Use && x.ProductionMinimum > 0).ForEach(materialConstraint =>
            {
                var materialTypedId = materialConstraint.MaterialTypedId;
                // Activation needs ingredient values on the constraint; without them, activate is
                // 0 in both branches.
                var hasNumeratorConstraintExtraConstraint = materialConstraint.MaterialConstraintValuesIngredient.Any();
                if (materialConstraint.IsIngredient)
                {
                    // A finite ingredient minimum adds nothing; only positive infinity creates a
                    // variable here.
                    if (materialConstraint.ProductionMinimum == double.PositiveInfinity)
                    {
                        const double activateForAmount = 99999;
                        //only items having lot codes and found in model.Columns could be added, but should not throw an exception
                        var q = model.ConstraintParameters.CountExt(x => !x.Minimum.IsNonBindingConstraint() && !x.Maximum.IsNonBindingConstraint());
                        // The lots that the mapper links to this material, paired with their
                        // codes; Distinct compares the anonymous pairs by LotCode and Lot.
                        var lotCodes = lotIdToLinkedMaterialTypedIdMapper
                            .Where(y => y.Value == materialConstraint.MaterialTypedId)
                            .Select(y => lots.Single(x => x.Id == y.Key))
                            .Select(x => new { LotCode = x.LotCode, Lot = x }).Distinct()
                            .ToList();

                        // Keeps barcodes marked IsLot whose LinkedObjectId is one of these lots'
                        // ids, so a column can be found by barcode as well as by lot code.
                        var barcodesOfLotCodes = (from barcode in lotCodes.SelectMany(x => x.Lot.Barcodes)
                                                  join lotCodeFromBarecode in lotCodes on barcode.LinkedObjectId
                                                      equals lotCodeFromBarecode.Lot.Id
                                                  where barcode.IsLot
                                                  select barcode).ToList();

                        var solverColumnCounts = solverColumnsCurrent
                            .CountExt(x => lotCodes.Any(lotCode => lotCode.LotCode == x.Code) || barcodesOfLotCodes.Any(barcode => barcode.Barcode == x.Code));

                        // Activation is 99999 only when ingredient values exist and at least one
                        // column carries a matching lot code or barcode; otherwise it is 0.
                        var activate = hasNumeratorConstraintExtraConstraint && solverColumnCounts > 0 ? activateForAmount : 0;
                        var return1 = optimizer.SetVariable(q, $"ProductionMinimum PackId {materialConstraint.PackId}", materialConstraint.Id, 0, materialConstraint.ProductionMinimum, activate, null, true, materialConstraint.Use);
                        if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
                        {
                            // Each distinct code is looked up among the columns. For relative
                            // includes the column name must also be "<code> <include id>", and
                            // codes without a column are skipped.
                            lotCodes.Select(x => x.LotCode).Concat(barcodesOfLotCodes.Select(x => x.Barcode)).Distinct().ForEach(x =>
                                {
                                    var solverColumnCurrent = solverColumnsCurrent.GetFirstOrDefault(y => y.Code == x && (!relative || $"{x} {productionOrderCanOptimizeCurrent.Id}" == y.Name));
                                    if (solverColumnCurrent is not null)
                                    {
                                        subModel.LinearProgram.SetCategory(new[] { solverColumnCurrent.Index - 1 }, return1 - 1, LinearProgramItemType.NumeratorConstraintRecipeRestriction, solverColumnCurrent.Code, productionOrderCanOptimizeCurrent.ProductionOrder.Recipe.Code);
                                    }
                                }
                            );
                        }
                    }
                }
                else
                {
                    // Non-ingredient constraints: mapper entries for this material, with any
                    // positive minimum.
                    var filteredLotIdToLinkedMaterialTypedIdMapper = lotIdToLinkedMaterialTypedIdMapper
                        .Where(y => y.Value == materialConstraint.MaterialTypedId)
                        .ToList();
                    // Lot-linked constraints are narrowed to entries whose
                    // GetMinMaxLowerUpperLimitFlag returns 1; if none pass, the unfiltered list is
                    // kept.
                    if (materialConstraint.LinkedMaterialTypeName == nameof(Lot))
                    {
                        // because fictitious lots are not supported with this method due to missing column or combination of lot and clients, currently production minimum amounts are just not used, but in a more not configurable formula this could be used instead of the testfactor below.
                        var filteredLotIdToLinkedMaterialTypedIdMapperTemp = filteredLotIdToLinkedMaterialTypedIdMapper
                            .Where(x => 1 == productionOrderCanOptimize.GetMinMaxLowerUpperLimitFlag(
                                model.SetAndConstraints.TestFactor,
                                model.SetAndConstraints.TestFactorHcd,
                                lots.Single(y =>
                                        y.Id == x.Key &&
                                        y.LinkedMaterialTypeName == nameof(Lot))
                                    .BestmixSolverType)).ToList();
                        if (filteredLotIdToLinkedMaterialTypedIdMapperTemp.Count > 0)
                        {
                            filteredLotIdToLinkedMaterialTypedIdMapper =
                                filteredLotIdToLinkedMaterialTypedIdMapperTemp;
                        }
                    }

                    // A finite minimum still gets a variable here, but with activation 0; only
                    // positive infinity yields 99999.
                    var activateForAmount = materialConstraint.ProductionMinimum == double.PositiveInfinity ? 99999 : 0;
                    var q = model.ConstraintParameters.CountExt(x => !x.Minimum.IsNonBindingConstraint() && !x.Maximum.IsNonBindingConstraint());
                    //only items having lot codes and found in model.Columns could be added, but should not throw an exception
                    var lotCodes = filteredLotIdToLinkedMaterialTypedIdMapper
                            .Where(y => y.Value == materialTypedId)
                            .Select(y => lots.Single(x => x.Id == y.Key))
                            .Select(x => new { LotCode = x.LotCode, Lot = x }).Distinct()
                            .ToList();

                    // Same barcode matching as the ingredient branch, over the narrowed mapper
                    // entries.
                    var barcodesOfLotCodes = (from barcode in lotCodes.SelectMany(x => x.Lot.Barcodes)
                                              join lotCodeFromBarecode in lotCodes on barcode.LinkedObjectId
                                                  equals lotCodeFromBarecode.Lot.Id
                                              where barcode.IsLot
                                              select barcode).ToList();

                    var solverColumnCounts = solverColumnsCurrent
                        .CountExt(x => lotCodes.Any(lotCode => lotCode.LotCode == x.Code) || barcodesOfLotCodes.Any(barcode => barcode.Barcode == x.Code));

                    var activate = hasNumeratorConstraintExtraConstraint && solverColumnCounts > 0 ? activateForAmount : 0;
                    var return1 = optimizer.SetVariable(q, $"ProductionMinimum PackId {materialConstraint.PackId}", materialConstraint.Id, 0, materialConstraint.ProductionMinimum, activate, null, true, materialConstraint.Use);
                    // Same AmountRecipe column tagging as the ingredient branch, including the
                    // name check for relative includes.
                    if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
                    {
                        lotCodes.Select(x => x.LotCode).Concat(barcodesOfLotCodes.Select(x => x.Barcode)).Distinct().ForEach(x =>
                        {
                            var solverColumnCurrent = solverColumnsCurrent.GetFirstOrDefault(y => y.Code == x && (!relative || $"{x} {productionOrderCanOptimizeCurrent.Id}" == y.Name));
                            if (solverColumnCurrent is not null)
                            {
                                subModel.LinearProgram.SetCategory(new[] { solverColumnCurrent.Index - 1 }, return1 - 1, LinearProgramItemType.NumeratorConstraintRecipeRestriction, solverColumnCurrent.Code, productionOrderCanOptimizeCurrent.ProductionOrder.Recipe.Code);
                            }
                        }
                        );
                    }
                }
            });
        }
    }
}

// Create_FIFO_FEFO_Constraints' group body as the first commit's ProductionOrdersOptimizer.FifoFefoConstraints.cs has it (the built piece bounds
// the group's quantity by one AddConstraint): built on a solver-matrix API that exists nowhere in the tree (SolverMatrix.SetGtEntry/
// SetLtEntry/SetEqEntry, SolverColumn.LinkedBaseMaterialQuantity/Multiplier/Row, SolverVariable(index) constraints).
// Kept here unchanged.
public partial class ProductionOrdersOptimizer
{
        /// <summary>
        /// Rejects models that optimize min price per reference nutrient by setting an error on the
        /// sub-model. Otherwise it groups lots by linked base material and, for each group, bounds
        /// every column, fixes each lot's quantity, and builds a quantity sum against the total
        /// weight. When all batch counts are equal it also builds a flow sum and a count sum
        /// against the number of batches.
        /// </summary>
        private void Create_FIFO_FEFO_Constraints(
            SolverModel model,
            SolverSubModel subModel,
            double totalWeight,
            int nrOfBatches,
            bool allNrOfBatchesEqual,
            List<Lot> lots,
            Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic,
            Dictionary<SolverVariable, HashSet<int>> allPriorities,
            Dictionary<int, LotPackaging> fullPackagingsById,
            Dictionary<NorrorelTypedId, HashSet<int>> ignoreFullPackagingsByPOTypedId,
            Func<Lot, long?> priorityFunc)
        {
            // The error goes on the sub-model and nothing is added; the caller must check
            // subModel.Error.
            if (model.OptimizeMinPricePerRefNutr)
            {
                subModel.Error = new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
                return;
            }

            var solverMatrix = subModel.SolverMatrix;
            // Columns are grouped by their MaterialConstraint id and later looked up with a lot
            // id.
            var columnsByLotId = subModel.Columns.GroupBy(x => x.MaterialConstraint.Id).ToDictionary(
                x => x.Key,
                x => x.ToList());

            // Lots without a linked base material are left out; lots sharing one form a group, and
            // the group's first lot's constraint gives the min and max.
            lots
                .Where(lot => lot.LinkedBaseMaterialTypedId is not null)
                .Select(lot => (Lot: lot, Columns: columnsByLotId.GetValueForKey(lot.Id)))
                .GroupBy(x => x.Lot.LinkedBaseMaterialTypedId)
                .Select(x => x.ToList())
                .ForEach(sameLinkedBaseMaterialLots =>
                {
                    // Create a constraint per linked basematerial group such that
                    // the sum of the quantity multiplied by the powder factor for each uoq in each group
                    // must be between the min and max constraints of the basematerial for the production order
                    // uoq = unit of quantity
                    var materialConstraint = productionOrderLotConstraintsDic[sameLinkedBaseMaterialLots.First().Lot.Id];
                    // Three consecutive indices starting at the current constraint count, for the
                    // quantity, flow and count constraints.
                    var quantityConstraint = new SolverVariable(subModel.Constraints.Count) { IsConstraint = true };
                    var flowConstraint = new SolverVariable(subModel.Constraints.Count + 1) { IsConstraint = true };
                    var nrConstraint = new SolverVariable(subModel.Constraints.Count + 2) { IsConstraint = true };
                    SolverTerm quantitySum = null;
                    SolverTerm flowSum = null;
                    SolverTerm nrSum = null;
                    foreach (var (lot, columns) in sameLinkedBaseMaterialLots)
                    {
                        // Filter duplicate columns with the same variable
                        var filteredColumns = new Dictionary<SolverVariable, SolverColumn>(columns.Count);

                        // Columns sharing a SolverVariable are merged into the first one by
                        // mutating it. LinkedBaseMaterialQuantity is always summed, and Quantity
                        // only when batch counts differ; linked quantities 2 and 3 leave 5.
                        columns.ForEach(column =>
                        {
                            if (filteredColumns.TryGetValue(column.SolverVariable, out var value))
                            {
                                if (allNrOfBatchesEqual)
                                {
                                    value.LinkedBaseMaterialQuantity += column.LinkedBaseMaterialQuantity;
                                }
                                else
                                {
                                    value.Quantity += column.Quantity;
                                    value.LinkedBaseMaterialQuantity += column.LinkedBaseMaterialQuantity;
                                }
                                return;
                            }

                            filteredColumns.Add(column.SolverVariable, column);
                        });

                        // Create constraint for the filtered columns from different lots
                        filteredColumns.Values.ForEach(column =>
                        {
                            // Linked quantity times multiplier, so 5 × 0.8 gives 4; this bounds
                            // the row by the constraint's min and max and enters the quantity sum.
                            var columnValue = column.LinkedBaseMaterialQuantity * column.Multiplier;
                            solverMatrix.SetGtEntry(columnValue, column.Row, materialConstraint.Min);
                            solverMatrix.SetLtEntry(columnValue, column.Row, materialConstraint.Max);
                            quantitySum += columnValue * column.SolverVariable;
                            // Flow and count terms are collected only when every batch count is
                            // equal; otherwise they are never used.
                            if (allNrOfBatchesEqual)
                            {
                                flowSum += column.Quantity * column.SolverVariable;
                                nrSum += column.SolverVariable;
                            }
                            // Each column's linked quantity is tied to the lot's quantity on the
                            // column's row.
                            solverMatrix.SetEqEntry(column.LinkedBaseMaterialQuantity, column.Row, lot.Quantity);
                        });
                    }

                    // The group's quantity constraint is set equal to the total weight and below
                    // the summed column values.
                    solverMatrix.SetEqEntry(1, quantityConstraint, totalWeight);
                    solverMatrix.SetLtEntry(1, quantityConstraint, quantitySum);

                    // With differing batch counts, the group ends after the quantity constraint.
                    if (!allNrOfBatchesEqual)
                    {
                        return;
                    }

                    // The flow constraint equals the batch count, and the quantity constraint gets
                    // the flow sum weighted by the total weight.
                    solverMatrix.SetEqEntry(1, flowConstraint, nrOfBatches);
                    solverMatrix.SetGtEntry(totalWeight, quantityConstraint, flowSum);

                    // The count constraint equals the batch count and is bounded by the sum of the
                    // group's variables.
                    solverMatrix.SetEqEntry(1, nrConstraint, nrOfBatches);
                    solverMatrix.SetLtEntry(1, nrConstraint, nrSum);
                });
        }
}

// The first commit's two public Optimize wrappers of ProductionOrdersOptimizer.cs, unchanged: they call the per-order
// Optimize at the top of this file. The built wrappers in ProductionOrdersOptimizer.cs hold the same steps and call the
// Optimize of ProductionOrdersOptimizer.Optimize.cs instead.
public partial class ProductionOrdersOptimizer
{
    /// <summary>
    /// One order alone: a one-element list, lookups from shared state, the order's own multilevel,
    /// optimization type and deviation, no project constraints, and absolutePrice false.
    /// </summary>
    public async Task<ProductionOrdersOptimizerOptimizeResult> Optimize(ISolver solver, ProductionOrder productionOrder, int? ingredientPricelistId, IProcisionSharedState sharedState, List<ProductionRule> productionRules, ProductionOrdersOptimizerSettings optimizerSettings, Action<SolverModel, SolverSubModel, Dictionary<int, List<SolverColumn>>> createExtraConstraints = null)
    {
        var productionOrders = new List<ProductionOrder> { productionOrder };
        var result = CreateProductionOrdersOptimizerOptimizeResult();
        
        var productionOrdersById = sharedState.ProductionOrdersById;
        var productsById = sharedState.ProductsById;
        var productionOrderTemplatesById = sharedState.ProductionOrderTemplatesById;
        var originalExternalConstraintsById = sharedState.ExternalConstraintsById;
        var nutrientsById = sharedState.NutrientsById;
        var projectFormulaCache = sharedState.ProcisionFormulaCache;
        var lotsById = sharedState.LotsById;

        await Optimize(result, solver, productionOrder.AllowMultilevel, productionOrders, productionOrdersById, productsById, productionOrderTemplatesById, ingredientPricelistId, originalExternalConstraintsById, nutrientsById, productionRules, null, null, null, absolutePrice: false, productionOrder.OptimizationType, productionOrder.AllowedDeviation, optimizerSettings, projectFormulaCache, lotsById, sharedState.DeclarationIngredientsByIdByDeclarationSetId, sharedState.DeclarationCategoriesByIdByDeclarationSetId, sharedState.DeclarationSetsById, sharedState.LayoutComponentsById, optimizerSettings.FormulaNoRelaxConstraints, createExtraConstraints);
        
        return result;
    }

    /// <summary>
    /// Sorts the orders by the named method, then either optimizes each alone and merges the
    /// results, or optimizes all in one call with the project's constraints.
    /// </summary>
    public async Task<ProductionOrdersOptimizerOptimizeResult> Optimize(ISolver solver, ProductionOrderProject productionOrderProject, IEnumerable<ProductionOrder> unorderedProductionOrders, IProcisionSharedState sharedState, List<ProductionRule> productionRules, ProductionOrdersOptimizerSettings optimizerSettings, string sortingMethodName, List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints = null, Action<SolverModel, SolverSubModel, Dictionary<int, List<SolverColumn>>> createExtraConstraints = null)
    {
        var productionOrders = ProductionOrderHelper.OrderBySortingMethod(unorderedProductionOrders, sortingMethodName).ToList();
        var result = CreateProductionOrdersOptimizerOptimizeResult();
        
        var productionOrdersById = sharedState.ProductionOrdersById;
        var productsById = sharedState.ProductsById;
        var productionOrderTemplatesById = sharedState.ProductionOrderTemplatesById;
        var originalExternalConstraintsById = sharedState.ExternalConstraintsById;
        var nutrientsById = sharedState.NutrientsById;
        var projectFormulaCache = sharedState.ProcisionFormulaCache;
        var lotsById = sharedState.LotsById;

        // Each order gets its own result, with no production rules, no project constraints, no
        // no-relax constraints and absolutePrice true.
        if (optimizerSettings.OneByOne)
        {
            var results = new List<ProductionOrdersOptimizerOptimizeResult>(productionOrders.Count);
            foreach (var po in productionOrders)
            {
                var productionOrderResult = CreateProductionOrdersOptimizerOptimizeResult();
                results.Add(productionOrderResult);

                await Optimize(productionOrderResult, solver, productionOrderProject.AllowMultilevel, [po], productionOrdersById, productsById, productionOrderTemplatesById, productionOrderProject.IngredientPricelistId, originalExternalConstraintsById, nutrientsById, [], null, null, null, true, productionOrderProject.OptimizationType, productionOrderProject.AllowedDeviation, optimizerSettings, projectFormulaCache, lotsById, sharedState.DeclarationIngredientsByIdByDeclarationSetId, sharedState.DeclarationCategoriesByIdByDeclarationSetId, sharedState.DeclarationSetsById, sharedState.LayoutComponentsById, null, createExtraConstraints);
                
                // Only token-free results add optimization results, yet later orders still run
                // after a failure.
                if (productionOrderResult.Token == null)
                    result.ProductionOrderOptimizationResults.AddRange(productionOrderResult.ProductionOrderOptimizationResults);
            }

            // The first token in order wins, and sums of nullable values skip nulls. The
            // per-weight price divides by all orders' quantity: 100 and 50 over 10 and 15 give 150
            // / 25 = 6.
            result.Token = results.FirstOrDefault(_ => _.Token != null)?.Token;
            result.ObjectiveValue = results.Sum(x => x.ObjectiveValue);
            result.TotalPrice = results.Sum(x => x.TotalPrice);
            result.TotalPricePerWeightUnit = result.TotalPrice / productionOrders.Sum(x => x.Quantity);
            // The first price seen for a lot id, in order sequence, is kept.
            result.LotVisualPriceOnProductByLotId = results
                .SelectMany(x => x.LotVisualPriceOnProductByLotId)
                .GroupBy(x => x.Key)
                .Select(x => new KeyValuePair<int, double?>(x.Key, x.First().Value))
                .ToList();
            result.ProductionOrderReportUnavailableMaterialsResults.AddRange(results.SelectMany(x => x.ProductionOrderReportUnavailableMaterialsResults));
        }
        else
        {
            // All orders go through one call, together with the project's lot, material and
            // consolidated constraints.
            await Optimize(result, solver, productionOrderProject.AllowMultilevel, productionOrders, productionOrdersById, productsById, productionOrderTemplatesById, productionOrderProject.IngredientPricelistId, originalExternalConstraintsById, nutrientsById, productionRules, productionOrderProject.ProductionOrderLotConstraints, productionOrderProject.ProductionOrderMaterialConstraints, productionOrderProject.ProductionOrderConsolidatedMaterialConstraints, absolutePrice: true, productionOrderProject.OptimizationType, productionOrderProject.AllowedDeviation, optimizerSettings, projectFormulaCache, lotsById, sharedState.DeclarationIngredientsByIdByDeclarationSetId, sharedState.DeclarationCategoriesByIdByDeclarationSetId, sharedState.DeclarationSetsById, sharedState.LayoutComponentsById, formulaNoRelaxConstraints, createExtraConstraints);
        }

        return result;
    }
}
