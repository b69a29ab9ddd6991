/*
 * Composition decorator that holds a materials control and a lots control. InitializeComposition
 * receives the production order with its material and lot composition rows. A material selection
 * is described by its typed id, parent production order id, parent node id and product master id.
 * It also has an Initialized flag, a sync-state switch and Clear.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public interface IProductionOrderProjectProductionOrderCompositionDecoratorViewModel
{
    ProductionOrderCompositionMaterialsControlViewModel CompositionMaterialsControl { get; }
    ProductionOrderCompositionLotsControlViewModel CompositionLotsControl { get; }

    Task InitializeComposition(ProductionOrder productionOrder, ProductionOrderMaterialCompositionRowCollection compositionMaterialRows, ProductionOrderLotCompositionRowCollection compositionLotRows);
    Task OnSelectedMaterialChanged(NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId);

    bool Initialized { get; }

    void SyncStateChanged(bool synced);

    void Clear();
}
