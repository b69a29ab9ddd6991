/*
 * A single async call that ensures synced composition state for a main production order id.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public interface ICanSyncCompositionState
{
    Task EnsureSyncedCompositionState(int mainProductionOrderId);
}
