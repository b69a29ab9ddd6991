/*
 * Combines the composition control and production order shell contracts, adding a synchronous
 * sync-state switch and Clear.
 */
using Bestmix.Frontend.ViewModels.Interfaces.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public interface IProductionOrderProjectProductionOrderCompositionControlViewModel : IProductionOrderCompositionControl, IProductionOrderShellViewModel
{
    void SyncStateChanged(bool synced);

    void Clear();
}
