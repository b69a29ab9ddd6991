/*
 * Recalculates the analysis of a single main production order, using the client-side shared state,
 * and may also redo the order that comes before it. Execute checks that the order is initialized
 * and still has its consumption-values flag set as dirty. CalculateAnalysis then computes the
 * analysis values and builds an analysis calculator. From that calculator it derives display
 * versions of each nutrient constraint bound. Once the work is done, both dirty flags are cleared,
 * so each order is worked out only once until it is marked dirty again.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using System.Collections.Concurrent;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectCalculateAnalysisForProductionOrder))]
public class ProductionOrderProjectCalculateAnalysisForProductionOrder : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectCalculateAnalysisForProductionOrder)} requires {nameof(ProductionOrderProjectSharedState)}");

        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

        // The production order id arrives as the integer argument of the function.
        int? productionOrderId = args.Int;

        Ensure.NotNull(productionOrderId, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectCalculateAnalysisForProductionOrder)} requires {nameof(productionOrderId)}");

        var productionOrderId2 = productionOrderId.Value;

        var productionOrderCalculateAnalysisHelper = new ProductionOrderCalculateAnalysisHelper(BusinessServices);

        var productionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderId2);

        Ensure.That(productionOrder.IsMain, "Analysis values should only be calculated for ProductionOrders at the main level.");

        Ensure.That(!productionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.Initialized), "All ProductionOrders should at least be initialized for optimization.");

        // This check, together with clearing the flag further down, means a second call for the
        // same order fails unless something has marked the order dirty again.
        Ensure.That(productionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.ConsumptionValuesCalculated), "PO consumption values have already been calculated, this should have been checked from calling scope.");

        var previousProductionOrderId = sharedState.PreviousProductionOrderIdByProductionOrderId.GetValueForKey(productionOrderId2);

        // An id of 0 means the order has no predecessor.
        var previousProductionOrder = previousProductionOrderId == 0 ? null : sharedState.ProductionOrdersById.GetValueForKey(previousProductionOrderId);

        // The product must be present in the shared state; the indexer does not fall back to a
        // default the way GetValueForKey might.
        var product = sharedState.ProductsById[productionOrder.ProductId];

        var recalculateCurrentPoAnalysis = productionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.ConsumptionValuesCalculated);

        // The previous order is redone only if it exists and its own consumption values are dirty
        // too.
        var recalculatePreviousPoAnalysis = previousProductionOrderId != 0 && previousProductionOrder != null && previousProductionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.ConsumptionValuesCalculated);

        if (recalculateCurrentPoAnalysis)
        {
            await CalculateAnalysis(productionOrder, previousProductionOrder, product, sharedState.LotsById, sharedState.ProcisionFormulaCache, sharedState.ProductsById, sharedState.ProductionOrdersById, recalculatePreviousPoAnalysis, productionOrderCalculateAnalysisHelper);

            // Flags are cleared only after the calculation has finished, so if it throws, the
            // orders stay dirty and will be tried again.
            productionOrder.InitializationPhase.ClearDirty(ProductionOrderInitializationPhase.ConsumptionValuesCalculated);

            if (recalculatePreviousPoAnalysis)
            {
                previousProductionOrder.InitializationPhase.ClearDirty(ProductionOrderInitializationPhase.ConsumptionValuesCalculated);
            }
        }
        return FunctionResponse.Ok();

    }

    /// <summary>
    /// Works on the current order first and then, when asked, on the previous one. Each order gets
    /// its own calculator.
    /// </summary>
    private async Task CalculateAnalysis(ProductionOrder productionOrder,
        ProductionOrder? previousProductionOrder,
        Product product,
        Dictionary<int, Lot> lotsById,
        FormulaCache cache,
        IDictionary<int, Product> productsById,
        ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
        bool recalculatePreviousPoAnalysis,
        ProductionOrderCalculateAnalysisHelper productionOrderCalculateAnalysisHelper)
    {
        // The evaporation factor is copied from the product before the calculation, so that the
        // analysis uses the product's current value.
        productionOrder.ProductEvaporationFactor = product.EvaporationFactor;

        //Current                    
        var analysisCalculator = await CalculateAnalysisValuesForProductionOrder(productionOrder, product, lotsById, cache, productsById, productionOrdersById, productionOrderCalculateAnalysisHelper);

        // Display values are filled in from the calculator that was built for this same order.
        CalculateNutrientConstraintDisplayValues(productionOrder.ProductionOrderNutrientConstraints, analysisCalculator);


        if (recalculatePreviousPoAnalysis && previousProductionOrder != null)
        {
            // The previous order is calculated with its own product, when that is loaded.
            analysisCalculator = await CalculateAnalysisValuesForProductionOrder(previousProductionOrder, productsById.GetValueForKey(previousProductionOrder.ProductId) ?? product, lotsById, cache, productsById, productionOrdersById, productionOrderCalculateAnalysisHelper);

            CalculateNutrientConstraintDisplayValues(previousProductionOrder.ProductionOrderNutrientConstraints, analysisCalculator);
        }
    }

    /// <summary>
    /// Approved orders skip the helper's recalculation, so their stored analysis values are used as
    /// they are. A calculator is still built and its display values worked out.
    /// </summary>
    private async Task<AnalysisCalculator> CalculateAnalysisValuesForProductionOrder(ProductionOrder productionOrder,
        Product product,
        Dictionary<int, Lot> lotsById,
        FormulaCache cache,
        IDictionary<int, Product> productsById,
        ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
        ProductionOrderCalculateAnalysisHelper productionOrderCalculateAnalysisHelper)
    {
        if (!productionOrder.IsApproved)
        {
            await productionOrderCalculateAnalysisHelper.CalculateAnalysisValues(productionOrder, product, lotsById, cache, productsById, productionOrdersById);
        }

        // The calculator works per the order's own base for the analysis unit.
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(productionOrder, BusinessServices, productionOrder.PerBaseForAnalysisUnit);

        analysisCalculator.CalculateAnalysisDisplayValues();

        return analysisCalculator;
    }

    /// <summary>
    /// Fills in the visual bounds of each constraint by scaling the stored bounds.
    /// </summary>
    private static void CalculateNutrientConstraintDisplayValues(NutrientConstraintCollection nutrientConstraints, AnalysisCalculator analysisCalculator)
    {
        foreach (var nutrientConstraint in nutrientConstraints)
        {
            // Converting the value 1 gives a scale factor for each nutrient and constraint type.
            // For example, a factor of 10 turns a Minimum of 0.5 into a VisualMinimum of 5.
            var conversionFactorForDisplayValue = analysisCalculator.ConvertValueToDisplayValue(1d, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintType.Name);

            // All five bounds use the same factor, so the conversion is treated as purely
            // proportional.
            nutrientConstraint.VisualMinimum = nutrientConstraint.Minimum * conversionFactorForDisplayValue;

            nutrientConstraint.VisualMaximum = nutrientConstraint.Maximum * conversionFactorForDisplayValue;

            nutrientConstraint.VisualTarget = nutrientConstraint.Target * conversionFactorForDisplayValue;

            nutrientConstraint.VisualLowerLimit = nutrientConstraint.LowerLimit * conversionFactorForDisplayValue;

            nutrientConstraint.VisualUpperLimit = nutrientConstraint.UpperLimit * conversionFactorForDisplayValue;
        }
    }
}
