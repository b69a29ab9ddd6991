/*
 * External constraints tab contract: an async sync-composition hook and a request to refresh on
 * next activation.
 */
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public interface IProductionOrderConsolidatedExternalConstraintsTabViewModel
{   
    Task OnSyncComposition();
    void RefreshOnNextActivate();
}
