/*
 * Connects the consolidated-materials grids to shared functions that run through the view-model
 * helper. Overview and detail rows are built by those functions and deserialized from the JSON in
 * the response. Grid edits are sent back as set-value calls. Before a minimum or maximum from a
 * detail row is sent, the related quantity and batch values are synced for that row's main
 * production order. After a successful set-value call, a matching event is raised, while selection
 * changes are passed on as events without any function call. When overview rows are built
 * unsynced, optimize data is ensured first, and any results it reports are shown in a message
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials;

public class ProductionOrderProjectConsolidatedMaterialsController : IProductionOrderProjectConsolidatedMaterialsController
{
  private readonly ProductionOrderProjectConsolidatedMaterialsViewModel _consolidatedMaterialsViewModel;
  private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;

  public ProductionOrderProjectConsolidatedMaterialsController(ProductionOrderProjectViewModelHelper viewModelHelper)
  {
    this._viewModelHelper = viewModelHelper;
  }


  public event EventHandler<SelectedConsolidatedMaterialChangedEventArgs> SelectedConsolidatedMaterialChanged;
  public event EventHandler<GlobalMaterialConstraintValueChangedEventArgs> GlobalConsolidatedMaterialConstraintValueEdited;
  public event EventHandler<ConsolidatedMaterialConstraintValueChangedEventArgs> ConsolidatedMaterialConstraintValueEdited;


  /// <summary>
  /// When synced is false, optimize data is ensured and awaited before the build, so the build runs
  /// after it. The same flag is then passed to the build function. The rows are read from the JSON
  /// in the response result.
  /// </summary>
  public async Task<ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection> BuildConsolidatedMaterialOverviewRows(bool synced)
  {
    if (!synced) {      
      await this.EnsureDataForOptimize();
    }

    var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildConsolidatedMaterialOverviewRows, new ProductionOrderProjectBuildConsolidatedMaterialOverviewRowsArg(synced));
    var rows = response.Result.Json.FromJson<ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection>();
    return rows;
  }

  /// <summary>
  /// Maps the edited grid column to the field name sent to the shared function. Only VisualMinimum
  /// and VisualMaximum are accepted; any other column throws NotImplementedException before any
  /// call is made. The event is raised only when the call reports success, and it carries the
  /// material id, field name and new value, which may be null.
  /// </summary>
  public async Task OnGlobalMaterialConstraintValueEdited(ProductionOrderProjectConsolidatedMaterialsOverviewRow row, string gridFieldName)
  {
    string fieldName;
    double? newValue;

    if (gridFieldName == nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMinimum))
    {
      fieldName = nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMinimum);
      newValue = row.VisualMinimum;
    }
    else if (gridFieldName == nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMaximum))
    {
      fieldName = nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMaximum);
      newValue = row.VisualMaximum;
    }
    else
    {
      throw new NotImplementedException("gridFieldName " + gridFieldName);
    }

    var functionArg = new ProductionOrderProjectSetGlobalMaterialConstraintValueArg(row.MaterialTypedId, fieldName, newValue);

    var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectSetGlobalConsolidatedMaterialValue, functionArg);

    if (response.Success)
    {
      this.GlobalConsolidatedMaterialConstraintValueEdited?.Invoke(this, new GlobalMaterialConstraintValueChangedEventArgs(functionArg.MaterialTypedId, false, 0, functionArg.FieldName, functionArg.NewValue));
    }
  }


  /// <summary>
  /// Raises SelectedConsolidatedMaterialChanged synchronously with the row wrapped in event args;
  /// no shared function is called.
  /// </summary>
  public void OnSelectedConsolidatedMaterialChanged(ProductionOrderProjectConsolidatedMaterialsOverviewRow consolidatedMaterialRow)
  {
    var args = new SelectedConsolidatedMaterialChangedEventArgs(consolidatedMaterialRow);
    this.SelectedConsolidatedMaterialChanged?.Invoke(this, args);
  }

  /// <summary>
  /// Builds the detail rows for a single consolidated material, given by its typed id, and
  /// deserializes them from the response JSON.
  /// </summary>
  public async Task<ProductionOrderProjectConsolidatedMaterialsDetailRowCollection> BuildConsolidatedMaterialDetailRows(NorrorelTypedId consolidatedMaterialTypedId)
  {
    var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildConsolidatedMaterialDetailRows, new ProductionOrderProjectBuildConsolidatedMaterialDetailRowsArg(consolidatedMaterialTypedId));
    var rows = response.Result.Json.FromJson<ProductionOrderProjectConsolidatedMaterialsDetailRowCollection>();
    return rows;
  }

  public async Task OnConsolidatedMaterialConstraintValueEdited(ProductionOrderProjectConsolidatedMaterialsDetailRow row, string gridFieldName)
  {
    string fieldName;
    double? newValue;

    // The minimum, minimum quantity and minimum batch columns all resolve to the single field
    // VisualMinimum, and the maximum columns likewise resolve to VisualMaximum. The grid column
    // name is passed to the sync so it knows which of the three values was edited. Lower and upper
    // limits are sent as edited, with no sync. Example: editing VisualMaximumBatch syncs the row,
    // then sends VisualMaximum using the row's value after the sync.
    switch (gridFieldName)
    {
      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimum):      
      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimumQuantity):
      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimumBatch):
        // The sync must finish before row.VisualMinimum is read, because a successful sync
        // overwrites the row's values from the returned DTO.
        await SyncVisualMinMaxBatchQuantityValues(row.MainProductionOrderId, row, gridFieldName);

        fieldName = nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimum);
        newValue = row.VisualMinimum;
        break;
      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximum):
      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximumQuantity):
      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximumBatch):
        await SyncVisualMinMaxBatchQuantityValues(row.MainProductionOrderId, row, gridFieldName);

        fieldName = nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximum);
        newValue = row.VisualMaximum;
        break;

      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualLowerLimit):
        fieldName = nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualLowerLimit);
        newValue = row.VisualLowerLimit;
        break;

      case nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualUpperLimit):
        fieldName = nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualUpperLimit);
        newValue = row.VisualUpperLimit;
        break;

      default:
        throw new NotImplementedException("gridFieldName " + gridFieldName);
    }
    
    // The value is addressed by main production order id, material typed id and constraint type
    // name together.
    var functionArg = new ProductionOrderProjectSetConsolidatedMaterialValueArg(row.MainProductionOrderId, row.MaterialTypedId, row.ConstraintTypeName, fieldName, newValue);

    var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectSetConsolidatedMaterialValue, functionArg);

    if (response.Success)
    {
      this.ConsolidatedMaterialConstraintValueEdited?.Invoke(this, new ConsolidatedMaterialConstraintValueChangedEventArgs(functionArg.MainProductionOrderId, functionArg.MaterialTypedId, functionArg.FieldName, functionArg.NewValue));
    }
  }

  /// <summary>
  /// Looks up the production order by id in the helper's collection and sends the row's current
  /// values as a DTO, together with the edited column name. The row is updated in place from the
  /// returned DTO only on success; otherwise it keeps the values as typed.
  /// </summary>
  private async Task SyncVisualMinMaxBatchQuantityValues(int mainProductionOrderId, IHasVisualMinMaxBatchQuantity row, string fieldName)
  {
    var productionOrder = _viewModelHelper.ProductionOrdersById[mainProductionOrderId];

    var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSyncVisualMinMaxBatchQuantityValues, productionOrder,
      new ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg(row.ToDto(), fieldName, 0));
    if (response.Success)
    {
      var dto = response.Result.Json.FromJson<VisualMinMaxBatchQuantityDto>();
      row.FromDto(dto);
    }
  }

  /// <summary>
  /// Runs the ensure function inside a StopWatchTimer scope that ends when the using block exits.
  /// The response is read as a list of apply-constraints-from-product results, and the report
  /// dialog is shown only when that list has entries.
  /// </summary>
  private async Task EnsureDataForOptimize()
  {
    using (new StopWatchTimer(nameof(ProductionOrderProjectMaterialsControlViewModel) + "." + nameof(SharedFunction.ProductionOrderProjectEnsureDataForOptimize)))
    {
      var response = await this._viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectEnsureDataForOptimize);
      var result = response.Result.Json.FromJson<List<ProductionOrderApplyConstraintsFromProductResult>>();
      if (result.Any())
      {
        await ReportUnsupportedConstraintsFromProducts(result);
      }
    }
  }

  /// <summary>
  /// Passes the results to a shared function that turns them into message rows. The rows are then
  /// shown in a formula messages dialog with the load-results title, a grid settings key and the
  /// Procision image, and the dialog is awaited.
  /// </summary>
  private async Task ReportUnsupportedConstraintsFromProducts(List<ProductionOrderApplyConstraintsFromProductResult> applyConstraintsFromProductResults)
  {
    var response = await this._viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildUnsupportedConstraintsMessageRows, new ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg(applyConstraintsFromProductResults));

    var rows = response.Result.Json.FromJson<ProductionOrderFormulaMessageRowCollection>();
    var dialog = new ProductionOrderFormulaMessagesDialogViewModel(rows, BestmixToken.LoadResults_Messages, UserSettingKey.Multiblend_OptimizeResult_GridControl, BestmixImage.Procision);

    await _consolidatedMaterialsViewModel.DialogProvider.ShowDialog(dialog, _consolidatedMaterialsViewModel);
  }
}
