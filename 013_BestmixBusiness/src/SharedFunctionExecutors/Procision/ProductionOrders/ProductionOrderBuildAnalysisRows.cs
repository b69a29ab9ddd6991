/*
 * Builds the analysis rows for one production order from client-side shared state that arrives in
 * the pass-through object. Execute first looks up the product and any previous order, and
 * recalculates analysis values through CalculateAnalysisValues. That work fills in display values
 * on the order's nutrient constraints. Only then does ProductionOrderAnalysisHelper.BuildAnalysis
 * merge the order, product and previous-order analyses into rows. The recalculation has to run
 * first so that the rows read the values it fills in.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderBuildAnalysisRows), false)]
public sealed class ProductionOrderBuildAnalysisRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// The shared state exists only in the client process, so the call fails fast in any other
		// context rather than acting on a pass-through object that was never serialized.
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildAnalysisRows requires IProcisionSharedState");
		IProcisionSharedState sharedState = (IProcisionSharedState)(object)args.PassThroughObject;
		ProductionOrderBuildAnalysisRowsArg functionArg = args.Json.FromJson<ProductionOrderBuildAnalysisRowsArg>();
		Ensure.That(functionArg != null, "SharedFunction ProductionOrderBuildAnalysisRows requires ProductionOrderBuildAnalysisRowsArg");

		// Indexing the concurrent dictionary throws KeyNotFoundException if the product is not in
		// the shared state. The product is therefore assumed to be preloaded.
		Product product = sharedState.ProductsById[Entity.ProductId];
		// A missing map entry and a stored id of 0 both mean there is no previous order. A nonzero
		// id that is absent from ProductionOrdersById throws instead of yielding null.
		var previousProductionOrder = sharedState.PreviousProductionOrderIdByProductionOrderId.TryGetValue(Entity.Id, out var prevPoId) && prevPoId != 0
			? sharedState.ProductionOrdersById[prevPoId]
			: null;

		Dictionary<int, Lot> lotsById = sharedState.LotsById;
		FormulaCache formulaCache = sharedState.ProcisionFormulaCache;
		ConcurrentDictionary<int, Product> productsById = sharedState.ProductsById;
		ConcurrentDictionary<int, ProductionOrder> productionOrdersById = sharedState.ProductionOrdersById;
		Dictionary<int, ListNutrient>.ValueCollection nutrients = sharedState.ListNutrientsById.Values;
		bool recalculatePreviousPoAnalysis = functionArg.RecalculatePreviousPoAnalysis;
		int? unitSystemId = BusinessServices.WorkingDataSet.UnitSystemId;
		List<BestmixProductionOrderNutrientValueType> nutrientConstraintTypes = BestmixProductionOrderNutrientValueType.GetAll();

		// If the product's reference nutrient and value are invalid, the OnRef constraint type is
		// taken out of the list passed to BuildAnalysis.
		if (product.HasInvalidReferenceNutrientAndValue)
			nutrientConstraintTypes.Remove(BestmixProductionOrderNutrientValueType.OnRef);

		// When there is no previous order, an empty collection stands in, so BuildAnalysis always
		// receives a non-null previous analysis.
		AnalysisValueCollection previousProductionOrderAnalysis = previousProductionOrder?.Analysis ?? new AnalysisValueCollection();

		// This must complete before BuildAnalysis, because it recalculates the order's analysis
		// and sets the Visual* values on its nutrient constraints.
		await CalculateAnalysisValues(
			Entity,
			previousProductionOrder,
			product,
			lotsById,
			formulaCache,
			productsById,
			productionOrdersById,
			recalculatePreviousPoAnalysis);

		ProductionOrderAnalysisRowCollection rows = ProductionOrderAnalysisHelper.BuildAnalysis(
			Entity.ProductionOrderAnalysis,
			product.Analysis,
			previousProductionOrderAnalysis,
			nutrients,
			Entity.ProductionOrderNutrientConstraints,
			Entity.IsApproved,
			nutrientConstraintTypes,
			unitSystemId);

		return FunctionResponse.Ok(rows);
	}

	private async Task CalculateAnalysisValues(
		ProductionOrder entity,
		ProductionOrder? previousProductionOrder,
		Product product,
		Dictionary<int, Lot> lotsById,
		FormulaCache formulaCache,
		IDictionary<int, Product> productsById,
		ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
		bool recalculatePreviousPoAnalysis)
	{
		// One helper instance is shared by the current order's calculation and, when requested,
		// the previous order's.
		var helper = new ProductionOrderCalculateAnalysisHelper(BusinessServices);
		AnalysisCalculator analysisCalculator = await CalculateAnalysisValuesForProductionOrder(
			entity,
			product,
			lotsById,
			formulaCache,
			productsById,
			productionOrdersById,
			helper);

		// Constraint display values come only from the current order's calculator. The previous
		// order's constraints are never converted here.
		CalculateNutrientConstraintDisplayValues(entity.ProductionOrderNutrientConstraints, analysisCalculator);

		// The previous order is recalculated only on request and only if it exists. The calculator
		// returned for it is discarded.
		if (recalculatePreviousPoAnalysis && previousProductionOrder != null)
		{
			await CalculateAnalysisValuesForProductionOrder(
				previousProductionOrder,
				product,
				lotsById,
				formulaCache,
				productsById,
				productionOrdersById,
				helper);
		}
	}

	private async Task<AnalysisCalculator> CalculateAnalysisValuesForProductionOrder(
		ProductionOrder entity,
		Product product,
		Dictionary<int, Lot> lotsById,
		FormulaCache formulaCache,
		IDictionary<int, Product> productsById,
		ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
		ProductionOrderCalculateAnalysisHelper helper)
	{
		// Approved orders keep their stored analysis values, and only their display values are
		// recomputed below.
		if (!entity.IsApproved)
			await helper.CalculateAnalysisValues(entity, product, lotsById, formulaCache, productsById, productionOrdersById);

		// The calculator is built after the optional recalculation, so it sees the updated
		// analysis.
		AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(
			(IHasAnalysis)entity,
			BusinessServices,
			entity.PerBaseForAnalysisUnit);

		analysisCalculator.CalculateAnalysisDisplayValues();
		return analysisCalculator;
	}

	private static void CalculateNutrientConstraintDisplayValues(NutrientConstraintCollection nutrientConstraints, AnalysisCalculator analysisCalculator)
	{
		foreach (var constraint in nutrientConstraints)
		{
			// The code converts a value of 1 to obtain a per-unit scale factor and multiplies each
			// bound by it. For example, a factor of 10 turns Minimum 2.5 into VisualMinimum 25. A
			// null factor or a null bound gives a null visual value through nullable arithmetic.
			double? multiplier = analysisCalculator.ConvertValueToDisplayValue(1, constraint.NutrientId, constraint.ConstraintType.Name);
			constraint.VisualMinimum = constraint.Minimum * multiplier;
			constraint.VisualMaximum = constraint.Maximum * multiplier;
			constraint.VisualTarget = constraint.Target * multiplier;
			constraint.VisualLowerLimit = constraint.LowerLimit * multiplier;
			constraint.VisualUpperLimit = constraint.UpperLimit * multiplier;
		}
	}
}
