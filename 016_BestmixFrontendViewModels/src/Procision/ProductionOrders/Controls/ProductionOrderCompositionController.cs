/*
 * Relays composition edits from a production order screen to shared functions through the state
 * helper, then reports the outcome as events. An edit to a lot or material constraint value first
 * syncs the row's visual min/max batch and quantity values. It then sends a set-value function and
 * raises the matching event only if that function succeeds. Moving lots replaces the parent
 * order's lot composition with the collection the function returns. Material selection stores
 * MaterialParentNodeId, which later constraint edits pass to the sync call, so a row should be
 * selected before its values are edited.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

public sealed class ProductionOrderCompositionController : IProductionOrderCompositionController
{
    /// <summary>
    /// Every backend call here goes through this helper, which runs a shared function with the
    /// shared state and returns its response.
    /// </summary>
    private readonly IProductionOrderStateHelper _stateHelper;

    public ProductionOrderCompositionController(IProductionOrderStateHelper stateHelper)
    {
        _stateHelper = stateHelper;
        // The property has only a getter and is set only here, so it is false for every instance
        // of this class.
        InProject = false;
    }

    public bool InProject { get; }
    /// <summary>
    /// Written only by OnMaterialSelected, and 0 when no row is selected; both constraint-edit
    /// methods pass it to the sync call.
    /// </summary>
    public int MaterialParentNodeId { get; private set; }

    public bool HasDataPermissionOnProductionOrder(int productionOrderId, EntityPermission permission)
    {
        return _stateHelper.HasDataPermissionOnProductionOrder(productionOrderId, permission);
    }

    /// <summary>
    /// The function is awaited before the dialog is created, so the dialog is built from state the
    /// include initialization has already updated.
    /// </summary>
    public async Task<IncludeProductionOrderEditDialogViewModel> InitializeIncludeProductionOrderEditDialog(int productionOrderId)
    {
        await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderInitializeLinkedProductForInclude,
            new ProductionOrderInitializeLinkedProductForIncludeArg(productionOrderId));
        
        return _stateHelper.CreateIncludeProductionOrderEditDialog(productionOrderId);
    }

    /// <summary>
    /// Sends the row as a DTO together with the edited field, the node id and the evaporation flag.
    /// On success, the returned DTO is copied back into the row. On failure, the row keeps its
    /// values.
    /// </summary>
    private async Task SyncVisualMinMaxBatchQuantityValues(IHasVisualMinMaxBatchQuantity row, string fieldName, int materialParentNodeId, bool revertEvaporation)
    {
        var functionResponse = await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSyncVisualMinMaxBatchQuantityValues,
            new ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg(row.ToDto(), fieldName, materialParentNodeId, revertEvaporation));

        if (functionResponse.Success)
        {
            var visualMinMaxBatchQuantityDto = functionResponse.Result.Json.FromJson<VisualMinMaxBatchQuantityDto>();
            
            row.FromDto(visualMinMaxBatchQuantityDto);
        }
    }

    /// <summary>
    /// Returns the helper's task without awaiting it, so the caller observes the function's
    /// completion directly.
    /// </summary>
    public Task SetIgnoreCompletePackaging(ProductionOrder parentProductionOrder, int lotId, bool ignoreCompletePackaging)
    {
        return _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSetIgnoreCompletePackaging,
            new ProductionOrderSetIgnoreCompletePackagingArg(parentProductionOrder.Id, lotId, ignoreCompletePackaging));
    }

    /// <summary>
    /// Same pattern as SetIgnoreCompletePackaging: the parent order id and the lot id identify
    /// which lot gets the flag.
    /// </summary>
    public Task SetIgnoreLotAnalysis(ProductionOrder parentProductionOrder, int lotId, bool ignoreLotAnalysis)
    {
        return _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSetIgnoreLotAnalysis,
            new ProductionOrderSetIgnoreLotAnalysisArg(parentProductionOrder.Id, lotId, ignoreLotAnalysis));
    }

    public event EventHandler<MaterialConstraintValueChangedEventArgs>? LotConstraintValueEdited;

    /// <summary>
    /// Lot edits always sync with revertEvaporation set to true, whatever the field. Material edits
    /// sync only for visual min/max fields and pass false.
    /// </summary>
    public async Task OnLotConstraintValueEdited(ProductionOrder mainProductionOrder, int parentProductionOrderId, ProductionOrderLotCompositionRow row, string gridFieldName)
    {
        await SyncVisualMinMaxBatchQuantityValues(row, gridFieldName, MaterialParentNodeId, true);
        
        // The argument is built after the sync, so it reads the row values the sync may have just
        // overwritten.
        var setMaterialConstraintValueArg = ProcisionCompositionStateHelper.BuildSetLotValueArg(parentProductionOrderId, row, gridFieldName);
        var functionResponse = await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSetMaterialValue, setMaterialConstraintValueArg);

        if (functionResponse.Success)
        {
            // The main order becomes the parent typed id and the order holding the lot becomes the
            // child. The two are equal when the lot belongs to the main order itself.
            var parentProductionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);
            var productionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, parentProductionOrderId);
            
            // The event reuses the material, field and value already in the sent argument, so
            // listeners see exactly what was stored. It is not raised if the function fails.
            LotConstraintValueEdited?.Invoke(this, new MaterialConstraintValueChangedEventArgs(parentProductionOrderTypedId, productionOrderTypedId, setMaterialConstraintValueArg.MaterialTypedId, false,
                setMaterialConstraintValueArg.FieldName, setMaterialConstraintValueArg.NewValue));
        }
    }

    /// <summary>
    /// insertionSequence and movedLotIds go to the function together. On failure, the local
    /// composition is left as it was.
    /// </summary>
    public async Task MoveLotsInComposition(ProductionOrder parentProductionOrder, int insertionSequence, List<int> movedLotIds)
    {
        var functionResponse = await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderMoveLotsInComposition,
            new ProductionOrderMoveLotsInCompositionArg(parentProductionOrder.Id, movedLotIds, insertionSequence));

        if (functionResponse.Success)
        {
            var compositionValueCollection = functionResponse.Result.Json.FromJson<CompositionValueCollection>();
            
            // The whole lot composition is overwritten from the result rather than patched, so the
            // local order matches the returned sequence.
            parentProductionOrder.ProductionOrderLotComposition.OverwriteFrom(compositionValueCollection);
        }
    }

    public event EventHandler<ProductionOrderSelectedMaterialChangedEventArgs>? SelectedMaterialChanged;

    /// <summary>
    /// With a null row the event carries NorrorelTypedId.None and int.MinValue for the order and
    /// product master ids. MaterialParentNodeId becomes 0, so null gives (None, MinValue, 0,
    /// MinValue).
    /// </summary>
    public void OnMaterialSelected(ProductionOrderMaterialCompositionRow selectedRow)
    {
        var materialTypedId = NorrorelTypedId.None;
        var productionOrderId = int.MinValue;
        var materialParentNodeId = int.MinValue;
        var productMasterId = int.MinValue;
        
        if (selectedRow != null)
        {
            materialTypedId = selectedRow.MaterialTypedId;
            productionOrderId = selectedRow.ParentProductionOrderId;
            materialParentNodeId = selectedRow.ParentNodeId;
            productMasterId = selectedRow.ProductMasterId;
        }

        // Only the node id is mapped from the int.MinValue sentinel to 0. The event receives the
        // stored property, not the local variable.
        MaterialParentNodeId = materialParentNodeId == int.MinValue ? 0 : materialParentNodeId;
        SelectedMaterialChanged?.Invoke(this, new ProductionOrderSelectedMaterialChangedEventArgs(materialTypedId, productionOrderId, MaterialParentNodeId, productMasterId));
    }

    public event EventHandler<MaterialConstraintValueChangedEventArgs>? MaterialConstraintValueEdited;

    public async Task OnMaterialConstraintValueEdited(ProductionOrder mainProductionOrder, ProductionOrderMaterialCompositionRow row, string gridFieldName)
    {
        // Only these six visual min/max fields trigger a sync first. Any other field goes straight
        // to the set-value function.
        if (gridFieldName == nameof(ProductionOrderMaterialCompositionRow.VisualMinimum) ||
            gridFieldName == nameof(ProductionOrderMaterialCompositionRow.VisualMinimumQuantity) ||
            gridFieldName == nameof(ProductionOrderMaterialCompositionRow.VisualMinimumBatch) ||
            gridFieldName == nameof(ProductionOrderMaterialCompositionRow.VisualMaximum) ||
            gridFieldName == nameof(ProductionOrderMaterialCompositionRow.VisualMaximumQuantity) ||
            gridFieldName == nameof(ProductionOrderMaterialCompositionRow.VisualMaximumBatch))
        {
            await SyncVisualMinMaxBatchQuantityValues(row, gridFieldName, MaterialParentNodeId, false);
        }
        
        // Unlike the lot path, the argument is built from the row alone, since the row carries its
        // own parent order id.
        var setMaterialConstraintValueArg = ProcisionCompositionStateHelper.BuildSetMaterialValueArg(row, gridFieldName);
        var functionResponse = await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSetMaterialValue, setMaterialConstraintValueArg);

        if (functionResponse.Success)
        {
            var parentProductionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);
            // The child typed id comes from the row's parent order, which may be an included order
            // rather than the main one.
            var productionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, row.ParentProductionOrderId);
            
            MaterialConstraintValueEdited?.Invoke(this, new MaterialConstraintValueChangedEventArgs(parentProductionOrderTypedId, productionOrderTypedId, setMaterialConstraintValueArg.MaterialTypedId, false,
                setMaterialConstraintValueArg.FieldName, setMaterialConstraintValueArg.NewValue));
        }
    }

    public event EventHandler<ProductionOrderAddedIngredientsChangedEventArgs>? IngredientAdded;

    /// <summary>
    /// No function runs here: the method only raises events and returns a completed task.
    /// </summary>
    public Task AddIngredients(List<int> ingredientIds, ProductionOrder mainProductionOrder)
    {
        var parentProductionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);
        // Both typed ids come from the same main order id, so parent and child are identical in
        // the raised event.
        var productionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);

        IngredientAdded?.Invoke(this, new ProductionOrderAddedIngredientsChangedEventArgs(ingredientIds));
        // Raised after IngredientAdded with null material, field and value, so listeners of this
        // event cannot tell which value changed.
        MaterialConstraintValueEdited?.Invoke(this, new MaterialConstraintValueChangedEventArgs(parentProductionOrderTypedId, productionOrderTypedId, null, false, null, null));
        
        return Task.CompletedTask;
    }

    public event EventHandler<ProductionOrderAddedIngredientsChangedEventArgs>? IngredientRemoved;
    
    /// <summary>
    /// Mirrors AddIngredients. It reuses the added-ingredients event args type for
    /// IngredientRemoved and also raises MaterialConstraintValueEdited with null material, field
    /// and value.
    /// </summary>
    public Task RemoveIngredients(List<int> ingredientIds, ProductionOrder mainProductionOrder)
    {
        var parentProductionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);
        var productionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, mainProductionOrder.Id);

        IngredientRemoved?.Invoke(this, new ProductionOrderAddedIngredientsChangedEventArgs(ingredientIds));
        MaterialConstraintValueEdited?.Invoke(this, new MaterialConstraintValueChangedEventArgs(parentProductionOrderTypedId, productionOrderTypedId, null, false, null, null));

        return Task.CompletedTask;
    }

    public event EventHandler<IncludedProductionOrderEditedEventArgs>? IncludedProductionOrderEdited;

    /// <summary>
    /// Passes the row collection through to listeners unchanged; no function is called.
    /// </summary>
    public void OnIncludedProductionOrderEdited(ProductionOrderMaterialCompositionRowCollection materialCompositionRows)
    {
        IncludedProductionOrderEdited?.Invoke(this, new IncludedProductionOrderEditedEventArgs(materialCompositionRows));
    }

    public event EventHandler<ProductionOrderGridChangedEventArgs>? CompositionGridSet;
    
    /// <summary>
    /// Forwards the last focused grid section so listeners can act on the section that was active
    /// when the grid was set.
    /// </summary>
    public void OnCompositionGridSet(EFocusedScreenSection lastFocusedGridSection)
    {
        CompositionGridSet?.Invoke(this, new ProductionOrderGridChangedEventArgs(lastFocusedGridSection));
    }
}
