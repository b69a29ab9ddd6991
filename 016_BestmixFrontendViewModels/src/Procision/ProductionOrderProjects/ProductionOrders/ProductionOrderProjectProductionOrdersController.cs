/*
 * Connects the production-order screens of a project to shared functions that run against the
 * project's shared state. Almost every method sends a SharedFunction and its argument through the
 * view-model helper, and then takes the result from the response's JSON or pass-through object. On
 * failure the methods return null or an empty default, and the events are raised only after a call
 * has succeeded. MaterialParentNodeId is set when a material is selected and is later passed into
 * the visual min/max syncing of constraint edits, so OnMaterialSelected has to run before those
 * edits to target the right node. EnsureSyncedCompositionState asks whether the composition state
 * still needs building and, if it does, builds it through SyncCompositionState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Calvaria.Rows;
using OptimizationStatusChangedEventArgs = Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business.OptimizationStatusChangedEventArgs;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders;

/// <summary>
/// Implements the project controller and the composition controller, so composition grids built for
/// a single production order can also work inside a project, where more than one production order
/// shares one state.
/// </summary>
public sealed class ProductionOrderProjectProductionOrdersController : IProductionOrderProjectProductionOrdersController,
	IProductionOrderCompositionController, ICanSyncCompositionState
{
	/// <summary>
	/// The project edit screen that owns this controller; the code reads permissions, the template,
	/// the entity and one direct shared-function call from it.
	/// </summary>
	private readonly ProductionOrderProjectEditViewModel _shellViewModel;
	/// <summary>
	/// Runs the shared functions that pass along the shared state, and holds the project template,
	/// nutrient lists and the production orders looked up by id.
	/// </summary>
	private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
	/// <summary>
	/// The solver choice fixed at construction and sent with every optimize request.
	/// </summary>
	private readonly SolverKind _solverKind;

	/// <summary>
	/// Construction does no I/O; shared state is only filled once InitializeSharedState is awaited.
	/// </summary>
	public ProductionOrderProjectProductionOrdersController(
		ProductionOrderProjectEditViewModel shellViewModel,
		ProductionOrderProjectViewModelHelper viewModelHelper,
		SolverKind solverKind
	)
	{
		_shellViewModel = shellViewModel;
		_viewModelHelper = viewModelHelper;
		_solverKind = solverKind;
		// Fixed to true, because this controller only ever works inside a project.
		InProject = true;
		// Zero is the value used when no material row is selected; OnMaterialSelected maps its "no
		// parent node" case back to this same 0.
		MaterialParentNodeId = 0;
	}

	public bool InProject { get; }
	/// <summary>
	/// Changed only by OnMaterialSelected; the constraint-edit handlers read it to tell the min/max
	/// sync which parent node to use.
	/// </summary>
	public int MaterialParentNodeId { get; private set; }

	/// <summary>
	/// Looks up the production order through the helper's by-id lookup, then checks the permission
	/// against that domain object rather than against the id.
	/// </summary>
	public bool HasDataPermissionOnProductionOrder(int productionOrderId, EntityPermission permission)
	{
		return _shellViewModel.Permissions.HasDataPermission(_viewModelHelper.ProductionOrdersById[productionOrderId],
			permission);
	}

	/// <summary>
	/// Always completes with null; its only effect is the shared function it runs for the given
	/// production order.
	/// </summary>
	public async Task<IncludeProductionOrderEditDialogViewModel?> InitializeIncludeProductionOrderEditDialog(
		int productionOrderId)
	{
		// The linked product is still prepared in the shared state for the include flow, even
		// though no dialog object comes back to the caller.
		await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderInitializeLinkedProductForInclude,
			new ProductionOrderInitializeLinkedProductForIncludeArg(productionOrderId)
		);

		// A project holds no production-order edit screen and state helper, which the include dialog is
		// built on, so no dialog is created here (the result is nullable for this reason).
		return null;
	}

	/// <summary>
	/// Loads the stable dependencies into the shared state; the later shared-function calls of this
	/// controller run against that state.
	/// </summary>
	public Task InitializeSharedState()
	{
		return _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.Procision_HydrateSharedStateWithStableDependencies
		);
	}

	/// <summary>
	/// Returns the per-production-order results of applying product constraints, or null if the
	/// shared function fails.
	/// </summary>
	public async Task<List<ProductionOrderApplyConstraintsFromProductResult>> EnsureDataForOptimize()
	{
		// The timer is disposed when the using block ends, so the measured time covers both the
		// shared-function call and the JSON deserialization.
		using (new StopWatchTimer("ProductionOrderProject.EnsureDataForOptimize", NorrorelTrackCategory.Timer))
		{
			var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
				SharedFunction.ProductionOrderProjectEnsureDataForOptimize
			);

			List<ProductionOrderApplyConstraintsFromProductResult> result = null;
			if (response.Success)
			{
				result = JsonExtensions.FromJson<List<ProductionOrderApplyConstraintsFromProductResult>>(
					response.Result.Json
				);
			}

			return result;
		}
	}

	/// <summary>
	/// Syncs the shared state for just the production orders that took part in the optimization;
	/// the list is passed on unchanged.
	/// </summary>
	public Task SyncAfterOptimize(List<int> participatingProductionOrderIds)
	{
		return _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectSyncSharedState,
			new ProductionOrderProjectSyncSharedStateArg(participatingProductionOrderIds)
		);
	}

	/// <summary>
	/// Completes with null when the shared function fails; otherwise the production order is handed
	/// back as the response's pass-through object.
	/// </summary>
	public async Task<ProductionOrder?> EnsureInitializedProductionOrder(int productionOrderId)
	{
		ProductionOrder initializedProductionOrder = null;
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectEnsureInitializedProductionOrder,
			new FunctionArgument().WithInt(productionOrderId)
		);

		if (response.Success)
		{
			// The order comes back as an object rather than as JSON, so the cast hands back that
			// object itself and no deserialization step is involved.
			initializedProductionOrder = (ProductionOrder)response.Result.PassThroughObject;
		}

		return initializedProductionOrder;
	}

	/// <summary>
	/// Checks the CompositionState initialization phase for the main production order and rebuilds
	/// that state only when the check reports that it is needed.
	/// </summary>
	public async Task EnsureSyncedCompositionState(int mainProductionOrderId)
	{
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectVerifyProductionOrderInitializationPhase,
			new ProductionOrderProjectVerifyProductionOrderInitializationPhaseArg(
				mainProductionOrderId,
				ProductionOrderInitializationPhase.CompositionState
			)
		);

		// The shared function answers with a JSON boolean; true means the composition state has
		// not been built yet for this order.
		var requiredInitialization = response.Result.Json.FromJson<bool>();
		if (requiredInitialization)
		{
			await SyncCompositionState(mainProductionOrderId);
		}
	}

	/// <summary>
	/// Builds the composition state without any check, so calling it directly rebuilds even state
	/// that is already in sync.
	/// </summary>
	public Task SyncCompositionState(int mainProductionOrderId)
	{
		return _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectBuildProductionOrderCompositionState,
			new ProductionOrderProjectBuildProductionOrderCompositionStateArg(mainProductionOrderId)
		);
	}

	/// <summary>
	/// Completes with null on failure; otherwise deserializes the linked product from the response
	/// JSON.
	/// </summary>
	public async Task<Product> GetProductLinkedToProductionOrder(int productionOrderId)
	{
		Product linkedProduct = null;
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectGetProductLinkedToProductionOrder,
			new FunctionArgument().WithInt(productionOrderId)
		);

		if (response.Success)
		{
			linkedProduct = JsonExtensions.FromJson<Product>(response.Result.Json);
		}

		return linkedProduct;
	}

	public event EventHandler<MainProductionOrderChangedEventArgs> MainProductionOrderChanged;

	/// <summary>
	/// Sends the edited row as a DTO and, on success, writes the DTO that comes back into that same
	/// row, so the caller's row object is updated in place.
	/// </summary>
	private async Task SyncVisualMinMaxBatchQuantityValues(
		ProductionOrder mainProductionOrder,
		IHasVisualMinMaxBatchQuantity row,
		string fieldName,
		int materialParentNodeId,
		bool revertEvaporation
	)
	{
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSyncVisualMinMaxBatchQuantityValues,
			mainProductionOrder,
			new ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg(
				row.ToDto(),
				fieldName,
				materialParentNodeId,
				revertEvaporation
			)
		);

		if (response.Success)
		{
			var visualMinMaxBatchQuantityDto = response.Result.Json.FromJson<VisualMinMaxBatchQuantityDto>();
			row.FromDto(visualMinMaxBatchQuantityDto);
		}
	}
	
	public event EventHandler<OptimizationStatusChangedEventArgs> OptimizationStatusChanged;

	/// <summary>
	/// Runs the project optimization and, on success, raises OptimizationStatusChanged with the
	/// status and prices. On failure it returns a fresh, empty result object rather than null and
	/// raises no event.
	/// </summary>
	public async Task<ProductionOrderProjectOptimizeResult> Optimize(
		bool firstTimeOptimize,
		List<ProductionRule> productionRules,
		SubOptimal subOptimal,
		bool ignoredProductionRules,
		bool ignoreCombinationConstraints,
		bool oneByOne
	)
	{
		var projectOptimizeResult = new ProductionOrderProjectOptimizeResult();
		// The ignoredProductionRules flag is not part of the argument; it is only used below, to
		// adjust the status that is reported.
		var arg = new ProductionOrderProjectOptimizeArg(
			_solverKind,
			firstTimeOptimize,
			productionRules,
			subOptimal,
			ignoreCombinationConstraints,
			oneByOne
		);

		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectOptimize,
			arg
		);

		if (response.Success)
		{
			projectOptimizeResult = response.Result.Json.FromJson<ProductionOrderProjectOptimizeResult>();
			var optimizationStatusName = projectOptimizeResult.OptimizationStatusName;

			// When production rules were ignored, an optimal answer is reported as suboptimal. For
			// example, a solver result named Optimal with ignoredProductionRules true comes back
			// to the caller with the Suboptimal name.
			if (optimizationStatusName ==
			    BestmixFormulaOptimizationStatus.Optimal.Name && ignoredProductionRules)
			{
				projectOptimizeResult.OptimizationStatusName = BestmixFormulaOptimizationStatus.Suboptimal.Name;
			}

			// The event reads OptimizationStatus, TotalPrice and TotalPricePerWeightUnit from the
			// deserialized result, after the status name has been adjusted above.
			OptimizationStatusChanged?.Invoke(
				this,
				new OptimizationStatusChangedEventArgs(
					projectOptimizeResult.OptimizationStatus,
					projectOptimizeResult.TotalPrice,
					projectOptimizeResult.TotalPricePerWeightUnit
				)
			);
		}

		return projectOptimizeResult;
	}

	/// <summary>
	/// Takes a result from Optimize and sends its status name together with the
	/// per-production-order results, so each order in the shared state gets its own status.
	/// </summary>
	public async Task SetOptimizationStatusForProductionOrders(
		ProductionOrderProjectOptimizeResult projectOptimizeResult)
	{
		var arg = new ProductionOrderProjectSetOptimizationStatusArg(
			projectOptimizeResult.OptimizationStatusName,
			projectOptimizeResult.ProductionOrderOptimizationResults
		);
		await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectSetOptimizationStatus,
			arg
		);
	}

	/// <summary>
	/// When the template has no equation, the method calls nothing and returns a new, empty
	/// FunctionResponse, so callers have to check the response rather than expect a call to have
	/// been made.
	/// </summary>
	public async Task<FunctionResponse> ExecuteEquation()
	{
		var response = new FunctionResponse();

		if (_shellViewModel.Template.EquationId != null)
		{
			// The ids of all production orders in the project entity are sent, so the equation
			// runs across the whole project, not just the selected order.
			var productionOrderIds = _shellViewModel.Entity.ProductionOrders.Select(x => x.Id).ToList();
			var arg = new ProductionOrderProjectExecuteEquationArg(
				_shellViewModel.Template.EquationId.Value,
				productionOrderIds
			);

			response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
				SharedFunction.ProductionOrderProjectExecuteEquation,
				arg
			);
		}

		return response;
	}

	/// <summary>
	/// Unlike the other calls, this one goes through the shell view model and passes the entity
	/// explicitly, with the production line id as its argument.
	/// </summary>
	public async Task<RulesAndSettingsForProductionLine> GetRulesAndSettingsForProductionLine(
		ProductionOrderProject entity)
	{
		var arg = new FunctionArgument().WithInt(entity.ProductionLineId);
		var functionResponse = await _shellViewModel.ExecuteSharedFunction(
			SharedFunction.ProductionOrderProjectGetRulesAndSettingsForProductionLine, entity, arg);
		// Deserializes without checking Success, so a failed call passes whatever JSON the
		// response carries straight to the deserializer.
		return functionResponse.Result.Json.FromJson<RulesAndSettingsForProductionLine>();
	}

	/// <summary>
	/// Sends the approve or reject flag and deserializes the approval result without a Success
	/// check.
	/// </summary>
	public async Task<ProductionOrderProjectApprovalResult> HandleApproval(bool approve)
	{
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectHandleApproval,
			new FunctionArgument().WithBool(approve)
		);

		return response.Result.Json.FromJson<ProductionOrderProjectApprovalResult>();
	}

	/// <summary>
	/// Only the ids passed in are sent, so the caller decides which production orders count as
	/// changed.
	/// </summary>
	public async Task SaveProductionOrders(List<int> productionOrderIdsWithChanges)
	{
		await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectHandleSaveProductionOrders,
			new FunctionArgument().WithIntList(productionOrderIdsWithChanges)
		);
	}

	public event EventHandler<ProductionOrderOverviewRowsRefreshedEventArgs> ProductionOrdersOverviewRowsRefreshed;

	/// <summary>
	/// On success, raises the refresh event with the flags for all approved and all unapproved and
	/// returns the rows; on failure it returns null and raises no event.
	/// </summary>
	public async Task<ProductionOrderProjectProductionOrderRowCollection> BuildProductionOrderOverviewRows()
	{
		ProductionOrderProjectBuildProductionOrderOverviewRowsResult result = null;
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectBuildProductionOrderOverviewRows
		);

		if (response.Success)
		{
			result = response.Result.Json.FromJson<ProductionOrderProjectBuildProductionOrderOverviewRowsResult>();

			// Trigger event with the status and any other relevant data
			ProductionOrdersOverviewRowsRefreshed?.Invoke(
				this,
				new ProductionOrderOverviewRowsRefreshedEventArgs(
					result.AllProductionOrdersInProjectAreApproved,
					result.AllProductionOrdersInProjectAreUnapproved
				));
		}

		// The null-conditional access yields null when the call failed and the result was never
		// set.
		return result?.ProductionOrderRows;
	}

	/// <summary>
	/// Sends the current rows as a JSON object and returns the rows the shared function gives back,
	/// or null on failure.
	/// </summary>
	public async Task<ProductionOrderProjectProductionOrderRowCollection> UpdateProductionOrderOverviewRows(
		ProductionOrderProjectProductionOrderRowCollection overviewRows
	)
	{
		ProductionOrderProjectProductionOrderRowCollection updatedRows = null;
		var arg = new FunctionArgument().WithJsonObject(overviewRows);

		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectUpdateProductionOrderOverviewRows, arg);

		if (response.Success)
		{
			updatedRows = response.Result.Json.FromJson<ProductionOrderProjectProductionOrderRowCollection>();
		}

		return updatedRows;
	}

	public event EventHandler<SelectedProductionOrderChangedEventArgs> SelectedProductionOrderChanged;

	/// <summary>
	/// Only raises the event; the selection is not stored in this controller.
	/// </summary>
	public void OnSelectedProductionOrderChanged(ProductionOrderProjectProductionOrderRow row)
	{
		SelectedProductionOrderChanged?.Invoke(this, new SelectedProductionOrderChangedEventArgs(row));
	}

	public event EventHandler ProductionOrderAddedOrRemoved;

	public void OnProductionOrderAddedOrRemoved()
	{
		ProductionOrderAddedOrRemoved?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Sets the "use" flag for one production order, then resets the helper's materials and raises
	/// MainProductionOrderChanged for that order.
	/// </summary>
	public async Task UpdateUseMainProductionOrder(int productionOrderId, bool use)
	{
		// Both values travel in a single FunctionArgument: the order id in Int and the flag in
		// Bool.
		FunctionArgument arg = new()
		{
			Int = productionOrderId,
			Bool = use
		};

		await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectSetUseForProductionOrder,
			arg
		);

		// The reset comes before the event, so the handlers of MainProductionOrderChanged run
		// after the materials have been reset.
		_viewModelHelper.ResetMaterials();
		MainProductionOrderChanged?.Invoke(this, new MainProductionOrderChangedEventArgs(productionOrderId));
	}

	/// <summary>
	/// Builds the composition rows for the given main production order instead of for the
	/// project-wide shared state; returns null on failure.
	/// </summary>
	public async Task<ProductionOrderBuildCompositionRowsResult> BuildCompositionRows(
		ProductionOrder mainProductionOrder)
	{
		ProductionOrderBuildCompositionRowsResult result = null;
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderBuildCompositionRows,
			mainProductionOrder
		);

		if (response.Success)
		{
			result = response.Result.Json.FromJson<ProductionOrderBuildCompositionRowsResult>();
		}

		return result;
	}

	/// <summary>
	/// Builds the lot rows under one parent production order at the given node within the main
	/// order's composition; returns null on failure.
	/// </summary>
	public async Task<ProductionOrderBuildLotRowsForParentProductionOrderResult> BuildLotRowsForParentProductionOrder(
		ProductionOrder mainProductionOrder,
		int parentProductionOrderId,
		int parentNodeId
	)
	{
		ProductionOrderBuildLotRowsForParentProductionOrderResult result = null;
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderBuildLotRowsForParentProductionOrder,
			mainProductionOrder,
			new ProductionOrderBuildLotRowsForParentProductionOrderArg(parentProductionOrderId, parentNodeId)
		);

		if (response.Success)
		{
			result = response.Result.Json
				.FromJson<ProductionOrderBuildLotRowsForParentProductionOrderResult>();
		}

		return result;
	}

	/// <summary>
	/// Sends the lot rows and returns the collection the shared function gives back, or null on
	/// failure; the rows passed in are not changed here.
	/// </summary>
	public async Task<ProductionOrderLotCompositionRowCollection?> UpdateLotRowsWithMissingPrices(
		ProductionOrder mainProductionOrder,
		ProductionOrderLotCompositionRowCollection compositionLotRows
	)
	{
		ProductionOrderLotCompositionRowCollection result = null;
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderUpdateLotRowsWithMissingPrices,
			mainProductionOrder,
			new ProductionOrderUpdateLotRowsWithMissingPricesArg(compositionLotRows)
		);

		if (response.Success)
		{
			result = response.Result.Json.FromJson<ProductionOrderLotCompositionRowCollection>();
		}

		return result;
	}

	/// <summary>
	/// On success, raises MainProductionOrderChanged with this production order's id, so listeners
	/// can rebuild the views that depend on it.
	/// </summary>
	public async Task SetIgnoreCompletePackaging(
		ProductionOrder productionOrder,
		int lotId,
		bool ignoreCompletePackaging
	)
	{
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSetIgnoreCompletePackaging,
			productionOrder,
			new ProductionOrderSetIgnoreCompletePackagingArg(
				productionOrder.Id,
				lotId,
				ignoreCompletePackaging
			)
		);

		if (response.Success)
		{
			MainProductionOrderChanged?.Invoke(this, new MainProductionOrderChangedEventArgs(productionOrder.Id));
		}
	}

	/// <summary>
	/// Works the same way as SetIgnoreCompletePackaging, but for the lot-analysis flag.
	/// </summary>
	public async Task SetIgnoreLotAnalysis(
		ProductionOrder productionOrder,
		int lotId,
		bool ignoreLotAnalysis
	)
	{
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSetIgnoreLotAnalysis,
			productionOrder,
			new ProductionOrderSetIgnoreLotAnalysisArg(
				productionOrder.Id,
				lotId,
				ignoreLotAnalysis
			)
		);

		if (response.Success)
		{
			MainProductionOrderChanged?.Invoke(this, new MainProductionOrderChangedEventArgs(productionOrder.Id));
		}
	}

	public event EventHandler<MaterialConstraintValueChangedEventArgs> LotConstraintValueEdited;

	/// <summary>
	/// Lot edits always sync the visual min/max values first, with evaporation reverted, and only
	/// then write the value to the shared state.
	/// </summary>
	public async Task OnLotConstraintValueEdited(
		ProductionOrder mainProductionOrder,
		int parentProductionOrderId,
		ProductionOrderLotCompositionRow row,
		string gridFieldName
	)
	{
		await SyncVisualMinMaxBatchQuantityValues(mainProductionOrder, row, gridFieldName, MaterialParentNodeId,
			true);

		// The argument holds the material id, field name and new value, and the event raised below
		// reads these same values from it.
		var setMaterialConstraintValueArg =
			ProcisionCompositionStateHelper.BuildSetLotValueArg(parentProductionOrderId, row, gridFieldName);
		var setMaterialValueResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSetMaterialValue,
			mainProductionOrder,
			setMaterialConstraintValueArg
		);

		if (setMaterialValueResponse.Success)
		{
			// The event names the main order and the parent order as typed ids; they differ when
			// the lot belongs to an included parent production order.
			var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder,
				mainProductionOrder.Id
			);

			var parentTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder,
				parentProductionOrderId
			);

			LotConstraintValueEdited?.Invoke(
				this,
				new MaterialConstraintValueChangedEventArgs(
					mainTypedId,
					parentTypedId,
					setMaterialConstraintValueArg.MaterialTypedId,
					false,
					setMaterialConstraintValueArg.FieldName,
					setMaterialConstraintValueArg.NewValue
				)
			);
		}
	}

	/// <summary>
	/// Moves the given lots to the insertion position within the parent order's composition; on
	/// success, the change is announced with the parent order's id.
	/// </summary>
	public async Task MoveLotsInComposition(
		ProductionOrder parentProductionOrder,
		int insertionSequence,
		List<int> movedLotIds
	)
	{
		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderMoveLotsInComposition,
			parentProductionOrder,
			new ProductionOrderMoveLotsInCompositionArg(
				parentProductionOrder.Id,
				movedLotIds,
				insertionSequence
			)
		);

		if (response.Success)
		{
			MainProductionOrderChanged?.Invoke(this,
				new MainProductionOrderChangedEventArgs(parentProductionOrder.Id));
		}
	}

	public event EventHandler<ProductionOrderSelectedMaterialChangedEventArgs> SelectedMaterialChanged;

	/// <summary>
	/// A null row stands for "nothing selected": the event then carries NorrorelTypedId.None and
	/// int.MinValue for each id.
	/// </summary>
	public void OnMaterialSelected(
		ProductionOrderMaterialCompositionRow selectedRow
	)
	{
		NorrorelTypedId materialTypedId;
		int parentProductionOrderId;
		int parentNodeId;
		int materialId;

		if (selectedRow is null)
		{
			materialTypedId = NorrorelTypedId.None;
			parentProductionOrderId = int.MinValue;
			parentNodeId = int.MinValue;
			materialId = int.MinValue;
		}
		else
		{
			materialTypedId = selectedRow.MaterialTypedId;
			parentProductionOrderId = selectedRow.ParentProductionOrderId;
			parentNodeId = selectedRow.ParentNodeId;
			// The material id sent with the event is the row's ProductMasterId.
			materialId = selectedRow.ProductMasterId;
		}

		// Stores 0 for no parent node. For example, a null row gives int.MinValue and stores 0,
		// while a row with ParentNodeId 7 stores 7.
		MaterialParentNodeId = parentNodeId == int.MinValue ? 0 : parentNodeId;
		SelectedMaterialChanged?.Invoke(
			this,
			new ProductionOrderSelectedMaterialChangedEventArgs(
				materialTypedId,
				parentProductionOrderId,
				parentNodeId,
				materialId
			)
		);
	}
	
	public event EventHandler<MaterialConstraintValueChangedEventArgs> MaterialConstraintValueEdited;
	
	/// <summary>
	/// For material rows, the visual min/max sync runs only for the six Visual minimum and maximum
	/// fields, and without reverting evaporation; other fields go straight to setting the value.
	/// </summary>
	public async Task OnMaterialConstraintValueEdited(
		ProductionOrder mainProductionOrder,
		ProductionOrderMaterialCompositionRow row,
		string gridFieldName
	)
	{
		string fn = gridFieldName;
		if (fn == "VisualMinimum" || fn == "VisualMinimumQuantity" || fn == "VisualMinimumBatch" ||
		    fn == "VisualMaximum" || fn == "VisualMaximumQuantity" || fn == "VisualMaximumBatch")
		{
			await SyncVisualMinMaxBatchQuantityValues(mainProductionOrder, row, gridFieldName,
				MaterialParentNodeId, false);
		}

		var setMaterialConstraintValueArg =
			ProcisionCompositionStateHelper.BuildSetMaterialValueArg(row, gridFieldName);
		var setMaterialValueResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderSetMaterialValue,
			mainProductionOrder,
			setMaterialConstraintValueArg
		);

		if (setMaterialValueResponse.Success)
		{
			var mainTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder,
				mainProductionOrder.Id
			);

			// The parent typed id comes from the row, so it is the main order itself unless the
			// material sits under an included production order.
			var parentTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder,
				row.ParentProductionOrderId
			);

			MaterialConstraintValueEdited?.Invoke(
				this,
				new MaterialConstraintValueChangedEventArgs(
					mainTypedId,
					parentTypedId,
					setMaterialConstraintValueArg.MaterialTypedId,
					false,
					setMaterialConstraintValueArg.FieldName,
					setMaterialConstraintValueArg.NewValue
				)
			);
		}
	}

	public event EventHandler<IncludedProductionOrderEditedEventArgs> IncludedProductionOrderEdited;

	/// <summary>
	/// Only forwards the edited composition rows to listeners, without calling any shared function.
	/// </summary>
	public void OnIncludedProductionOrderEdited(
		ProductionOrderMaterialCompositionRowCollection materialCompositionRows
	)
	{
		IncludedProductionOrderEdited?.Invoke(
			this, new IncludedProductionOrderEditedEventArgs(materialCompositionRows)
		);
	}

	public event EventHandler<ProductionOrderAddedIngredientsChangedEventArgs> IngredientAdded;

	public event EventHandler<ProductionOrderAddedIngredientsChangedEventArgs> IngredientRemoved;

	/// <summary>
	/// Calls no shared function; it raises IngredientAdded and then a general
	/// MaterialConstraintValueEdited.
	/// </summary>
	public Task AddIngredients(List<int> ingredientIds, ProductionOrder mainProductionOrder)
	{
		var productionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);
		IngredientAdded?.Invoke(this, new ProductionOrderAddedIngredientsChangedEventArgs(ingredientIds));
		// The main order is used as both main and parent, and material, field and value are null,
		// which marks the event as a change to the whole order rather than to one constraint.
		MaterialConstraintValueEdited?.Invoke(this, new MaterialConstraintValueChangedEventArgs(productionOrderTypedId, productionOrderTypedId, null, false, null, null));
		return Task.CompletedTask;
	}

	/// <summary>
	/// Mirrors AddIngredients, with IngredientRemoved in place of IngredientAdded.
	/// </summary>
	public Task RemoveIngredients(List<int> ingredientIds, ProductionOrder mainProductionOrder)
	{
		var productionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);
		IngredientRemoved?.Invoke(this, new ProductionOrderAddedIngredientsChangedEventArgs(ingredientIds));
		MaterialConstraintValueEdited?.Invoke(this, new MaterialConstraintValueChangedEventArgs(productionOrderTypedId, productionOrderTypedId, null, false, null, null));
		return Task.CompletedTask;
	}

	public async Task EnsureAnalysisForProductionOrder(int productionOrderId)
	{
		await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectEnsureAnalysisForProductionOrder,
			new FunctionArgument().WithInt(productionOrderId)
		);
	}

	/// <summary>
	/// Reads the flag from the project template rather than from a single production order.
	/// </summary>
	public bool GetTemplateMandatoryNST()
	{
		return _viewModelHelper.ProjectTemplate.MandatoryNST;
	}

	/// <summary>
	/// Filters the helper's nutrient selection tables by the project template.
	/// </summary>
	public NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
	{
		return NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(
			_viewModelHelper.ProjectTemplate,
			_viewModelHelper.NutrientSelectionTables
		);
	}

	/// <summary>
	/// Returns null when the shared function fails.
	/// </summary>
	public async Task<ProductionOrderAnalysisRowCollection> BuildAnalysisRows(
		int productionOrderId
	)
	{
		ProductionOrderAnalysisRowCollection analysisRows = null;

		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectBuildProductionOrderAnalysisRows,
			new FunctionArgument().WithInt(productionOrderId)
		);

		if (response.Success)
		{
			analysisRows = response.Result.Json.FromJson<ProductionOrderAnalysisRowCollection>();
		}

		return analysisRows;
	}

	public event EventHandler<NutrientSelectionTableSelectedEventArgs> NutrientSelectionTableSelected;

	public Task OnNutrientSelectionTableSelected(
		ListNutrientSelectionTable nutrientSelectionTable
	)
	{
		NutrientSelectionTableSelected?.Invoke(this,
			new NutrientSelectionTableSelectedEventArgs(nutrientSelectionTable));

		return Task.CompletedTask;
	}

	public event EventHandler<NutrientValueChangedEventArgs> NutrientConstraintValueEdited;

	/// <summary>
	/// Writes the nutrient constraint value to the shared state; only on success does it raise the
	/// event with FormulaDetail as the origin, using the values from the argument.
	/// </summary>
	public async Task OnNutrientConstraintValueEdited(
		ProductionOrderSetNutrientValueArg setNutrientArg
	)
	{
		var evenHandled = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectSetNutrientConstraintValue, setNutrientArg);

		if (evenHandled.Success)
		{
			NutrientConstraintValueEdited?.Invoke(this,
				new NutrientValueChangedEventArgs(
					NutrientChangeOrigin.FormulaDetail,
					setNutrientArg.MainFormulaTypedId,
					setNutrientArg.NutrientId,
					setNutrientArg.FieldName,
					setNutrientArg.ConstraintTypeName,
					setNutrientArg.NewValue
				));
		}
	}

	public List<int> GetAllSequencedNutrientSequenceIds()
	{
		return NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(_viewModelHelper.ListNutrients, false);
	}

	public NutrientSelectionTable GetNutrientSelectionTable(int id)
	{
		return _viewModelHelper.GetNutrientSelectionTable(id);
	}

	/// <summary>
	/// Returns null when the shared function fails.
	/// </summary>
	public async Task<ProductionOrderPrices> CalculatePricesForProductionOrder(
		int productionOrderId
	)
	{
		ProductionOrderPrices productionOrderPrices = null;

		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectCalculatePricesForProductionOrder,
			new FunctionArgument().WithInt(productionOrderId)
		);

		if (response.Success)
		{
			productionOrderPrices =
				JsonExtensions.FromJson<ProductionOrderPrices>(response.Result.Json);
		}

		return productionOrderPrices;
	}

	/// <summary>
	/// Returns the related data for one production order, or null on failure.
	/// </summary>
	public async Task<ProductionOrderProjectGetRelatedDataForProductionOrderResult?>
		GetRelatedDataForProductionOrder(int productionOrderId)
	{
		ProductionOrderProjectGetRelatedDataForProductionOrderResult productionOrderPrices = null;

		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
			SharedFunction.ProductionOrderProjectGetRelatedDataForProductionOrder,
			new FunctionArgument().WithInt(productionOrderId)
		);

		if (response.Success)
		{
			productionOrderPrices =
				JsonExtensions.FromJson<ProductionOrderProjectGetRelatedDataForProductionOrderResult>(
					response.Result.Json
				);
		}

		return productionOrderPrices;
	}

	public event EventHandler<ProductionOrderGridChangedEventArgs> CompositionGridSet;

	/// <summary>
	/// Only raises the event, passing on the screen section that last had focus.
	/// </summary>
	public void OnCompositionGridSet(EFocusedScreenSection lastFocusedGridSection)
	{
		CompositionGridSet?.Invoke(
			this,
			new ProductionOrderGridChangedEventArgs(lastFocusedGridSection)
		);
	}
}
