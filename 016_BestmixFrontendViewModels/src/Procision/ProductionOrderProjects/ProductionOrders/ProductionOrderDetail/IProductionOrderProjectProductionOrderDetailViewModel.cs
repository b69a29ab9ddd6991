/*
 * Detail view for the project's main production order, exposing that order and a production order
 * shell. It reacts asynchronously to entity refresh, main order changes and material selection. It
 * reacts synchronously to sync state, optimization status and nutrient table selection, and has
 * Clear. Material selection uses the same four arguments as the composition decorator.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public interface IProductionOrderProjectProductionOrderDetailViewModel
{
    ProductionOrder MainProductionOrder { get; }
    Task OnAfterEntityRefresh();

    Task SelectedMainProductionOrderChanged(ProductionOrder productionOrder);

    Task SelectedMaterialChanged(NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId);

    void SyncStateChanged(bool synced);

    void UpdateOptimizationStatus(BestmixFormulaOptimizationStatus argsOptimizationStatus);

    void OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable);

    IProductionOrderShellViewModel ProductionOrderShell { get; }

    void Clear();
}
