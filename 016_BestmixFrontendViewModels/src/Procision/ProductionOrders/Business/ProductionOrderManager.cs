/*
 * Runs each production-order operation as a shared function through the state helper, which passes
 * the shared state along with any argument object. Most builders deserialize the JSON result only
 * when the response succeeds and otherwise return null. Change-management flags on the helper
 * decide whether the composition state is rebuilt and whether the previous order's analysis is
 * recalculated, and each flag is cleared after its call. Analysis and price results raise events
 * once they arrive, and prices are also cached by order id. AddRejectedMaterials chains four calls
 * in a fixed order: add the materials, set the with-rejected flag, rebuild the tree, then
 * reinitialize the lots.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;

/// <summary>
/// The state helper supplies function execution, the change-management flags, the main production
/// order and the per-order price cache.
/// </summary>
public sealed class ProductionOrderManager(
	SharedState.IProductionOrderStateHelper viewModelStateHelper,
	SolverKind solverKind)
		: IProductionOrderManager, ICanSyncCompositionState
{
	private readonly SharedState.IProductionOrderStateHelper _viewModelStateHelper = viewModelStateHelper;
	/// <summary>
	/// Set once at construction and sent with every Optimize call.
	/// </summary>
	private readonly SolverKind _solverKind = solverKind;

	public async Task RebuildMaterialTree()
	{
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildMaterialTree);
	}

	/// <summary>
	/// Only the main production order's id is sent. The returned JSON is read as a bool only when
	/// the function succeeds; otherwise false is returned.
	/// </summary>
	public async Task<bool> ReinitializeLots(bool saveAfterSync)
	{
		var functionResponse = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.Procision_ReinitializeLots,
			new ReinitializeLotsArg([_viewModelStateHelper.MainProductionOrder.Id], saveAfterSync));
		return functionResponse.Success && functionResponse.Result.Json.FromJson<bool>();
	}

	public async Task AddIngredients(List<int> ingredientIds, string defaultConstraintTypeName)
	{
		// Sends the ingredient ids together with the constraint type name that new ingredients
		// should start with.
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderAddIngredients,
			new ProductionOrderAddIngredientsArg(ingredientIds, defaultConstraintTypeName));
	}

	public async Task SyncDataForAddedIngredients(List<int> ingredientIds)
	{
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSyncDataForAddedIngredients,
			new ProductionOrderSyncDataForAddedIngredientsArg(ingredientIds));
	}

	public async Task RemoveIngredients(List<int> ingredientIds)
	{
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderRemoveIngredients,
			new ProductionOrderRemoveIngredientsArg(ingredientIds));
	}

	public async Task EnsureSyncedCompositionState(int mainProductionOrderId)
	{
		// When the flag is false the rebuild is skipped, so repeated calls cost nothing until
		// something sets the flag again.
		if (_viewModelStateHelper.ChangeManagement.RebuildCompositionState)
		{
			await SyncCompositionState();
		}
	}

	public async Task SyncCompositionState()
	{
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildCompositionState);
		// The flag is reset without checking the response, so EnsureSyncedCompositionState skips
		// the rebuild until the flag is set again.
		_viewModelStateHelper.ChangeManagement.RebuildCompositionState = false;
	}

	public async Task<ProductionOrderBuildCompositionRowsResult?> BuildCompositionRows(
		ProductionOrder productionOrder)
	{
		ProductionOrderBuildCompositionRowsResult? result = null;

		// Sends the order to build rows for, plus the main production order's id as an Int
		// argument.
		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderBuildCompositionRows,
			productionOrder,
			new FunctionArgument { Int = _viewModelStateHelper.MainProductionOrder.Id });

		if (fr.Success)
		{
			var json = fr.Result.Json;
			result = json.FromJson<ProductionOrderBuildCompositionRowsResult>();
		}

		return result;
	}

	public async Task<ProductionOrderBuildConsolidatedCompositionRowsResult?> BuildConsolidatedCompositionRows(
		ProductionOrder productionOrder)
	{
		ProductionOrderBuildConsolidatedCompositionRowsResult? result = null;

		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderBuildConsolidatedCompositionRows,
			productionOrder);

		if (fr.Success)
		{
			var json = fr.Result.Json;
			result = json.FromJson<ProductionOrderBuildConsolidatedCompositionRowsResult>();
		}

		return result;
	}

	public async Task<ProductionOrderBuildLotRowsForParentProductionOrderResult?> BuildLotRowsForParentProductionOrder(
		int parentProductionOrderId,
		int parentNodeId)
	{
		ProductionOrderBuildLotRowsForParentProductionOrderResult? result = null;

		// The parent is identified by both its production order id and its node id within that
		// order.
		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderBuildLotRowsForParentProductionOrder,
			new ProductionOrderBuildLotRowsForParentProductionOrderArg(parentProductionOrderId, parentNodeId));

		if (fr.Success)
		{
			var json = fr.Result.Json;
			result = json.FromJson<ProductionOrderBuildLotRowsForParentProductionOrderResult>();
		}

		return result;
	}

	public event EventHandler<EventArgs>? AnalysisChanged;

	public async Task<ProductionOrderAnalysisRowCollection?> BuildAnalysisRows(ProductionOrder productionOrder)
	{
		ProductionOrderAnalysisRowCollection? result = null;

		// The flag is read once, so the value sent to the function is the same value that is
		// cleared later.
		var recalculatePreviousPoAnalysis = _viewModelStateHelper.ChangeManagement.RecalculatePreviousPoAnalysis;

		var functionArg = new ProductionOrderBuildAnalysisRowsArg(recalculatePreviousPoAnalysis);
		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderBuildAnalysisRows,
			productionOrder,
			functionArg);

		if (fr.Success)
		{
			// The flag is cleared only on success, so a failed build sends true again on the next
			// call.
			if (recalculatePreviousPoAnalysis)
			{
				_viewModelStateHelper.ChangeManagement.RecalculatePreviousPoAnalysis = false;
			}

			var json = fr.Result.Json;
			result = json.FromJson<ProductionOrderAnalysisRowCollection>();

			// Raised after the rows are deserialized; the event carries no data, so handlers must
			// read the analysis themselves.
			AnalysisChanged?.Invoke(this, EventArgs.Empty);
		}

		return result;
	}

	public event EventHandler<PricesChangedEventArgs>? PricesChanged;

	public async Task<ProductionOrderPrices?> CalculatePrices(ProductionOrder productionOrder)
	{
		ProductionOrderPrices? result = null;

		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderCalculatePrices,
			productionOrder);

		if (fr.Success)
		{
			var json = fr.Result.Json;
			result = json.FromJson<ProductionOrderPrices>();

			// The computed prices are written back to the entity before PricesChanged fires, so
			// handlers run after that update has completed.
			await UpdateEntityPrices(productionOrder, result);

			PricesChanged?.Invoke(this, new PricesChangedEventArgs(result));
		}

		// Written even when the call failed, so a failure stores null for this order and replaces
		// any earlier prices.
		_viewModelStateHelper.ProductionOrderPricesById[productionOrder.Id] = result;

		return result;
	}

	private Task UpdateEntityPrices(ProductionOrder productionOrder, ProductionOrderPrices prices)
	{
		return _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderUpdatePrices,
			productionOrder,
			new FunctionArgument().WithJsonObject(prices));
	}

	public async Task<ProductionOrderLotCompositionRowCollection?> UpdateLotRowsWithMissingPrices(
		ProductionOrderLotCompositionRowCollection compositionLotRows)
	{
		ProductionOrderLotCompositionRowCollection? result = null;

		var functionArguments = new ProductionOrderUpdateLotRowsWithMissingPricesArg(compositionLotRows);
		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderUpdateLotRowsWithMissingPrices,
			functionArguments
			);

		if (fr.Success)
		{
			var json = fr.Result.Json;
			result = json.FromJson<ProductionOrderLotCompositionRowCollection>();
		}

		return result;
	}

	public async Task SetReasonForChange()
	{
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSetReasonForChange);
	}

	public async Task<ProductionOrderOptimizeResult?> Optimize(
		List<ProductionRule> productionRules,
		SubOptimal subOptimal,
		List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints,
		bool ignoredProductionRules,
		bool ignoreCombinationConstraints = false)
	{
		// On failure this default-constructed result is returned rather than null, unlike the
		// other builders.
		var result = new ProductionOrderOptimizeResult();

		var arg = new ProductionOrderOptimizeArg(_solverKind, productionRules, subOptimal, formulaNoRelaxConstraints, ignoreCombinationConstraints);
		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderOptimize,
			arg);

		if (fr.Success)
		{
			result = fr.Result.Json.FromJson<ProductionOrderOptimizeResult>();

			// The non-short-circuit & still yields the same outcome as &&. For example, an Optimal
			// result with ignoredProductionRules true is reported as Suboptimal, while an Optimal
			// result with false stays Optimal.
			if (result.OptimizationStatusName == BestmixFormulaOptimizationStatus.Optimal.Name & ignoredProductionRules)
			{
				result.OptimizationStatusName = BestmixFormulaOptimizationStatus.Suboptimal.Name;
			}
		}

		return result;
	}

	public async Task<RulesAndSettingsForProductionLine?> GetRulesAndSettingsForProductionLine(
		int? productionLineId)
	{
		// productionLineId may be null and is passed through unchanged.
		var functionArguments = new FunctionArgument().WithInt(productionLineId);

		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.Procision_GetRulesAndSettingsForProductionLine,
			functionArguments);

		// The JSON is parsed only when the function succeeds; otherwise null is returned.
		return fr.Success ? fr.Result.Json.FromJson<RulesAndSettingsForProductionLine>() : null;
	}

	public async Task<ExtraMaterialsResult> AddRejectedMaterials(
		int productId,
		bool useProductCompositionAsConstraints)
	{
		// Adds the product's rejected materials and asks the function to sync the shared state.
		var args = new ProductionOrderAddRejectedMaterialsArg(
			productId: productId,
			useProductCompositionAsConstraints: useProductCompositionAsConstraints,
			syncSharedState: true);
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderAddRejectedMaterials,
			args);

		// Marks the order as using rejected materials, again through the shared state.
		var setWithRejectedArgs = new ProductionOrderSetWithRejectedMaterialsArg(withRejectedMaterials: true, useSharedState: true);
		await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSetWithRejectedMaterials,
			setWithRejectedArgs);

		// Runs after both rejected-material calls and before the lot reinitialization.
		await RebuildMaterialTree();

		// Lots are reinitialized without saving, and the resulting bool is wrapped as the result.
		return new ExtraMaterialsResult(await ReinitializeLots(false));
	}

	public async Task<FunctionResponse> ExecuteEquation(int productionOrderId, int? equationId)
	{
		// When equationId is null no function runs, and this empty response is returned.
		var result = new FunctionResponse();

		if (equationId != null)
		{
			// The equation id is sent first, followed by the production order id.
			var productionOrderCalculatorFunctionArg = new ProductionOrderExecuteEquationArg(equationId.Value, productionOrderId);
			result = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
				SharedFunction.ProductionOrderExecuteEquation,
				productionOrderCalculatorFunctionArg);
		}

		return result;
	}

	public async Task<ProductionOrderSaveEntityResult?> SaveProductionOrder(ProductionOrder entity)
	{
		ProductionOrderSaveEntityResult? result = null;

		// Runs without an extra argument; the JSON is parsed only on success, otherwise null is
		// returned.
		var fr = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSaveEntity);

		if (fr.Success)
		{
			var json = fr.Result.Json;
			result = json.FromJson<ProductionOrderSaveEntityResult>();
		}

		return result;
	}
}
