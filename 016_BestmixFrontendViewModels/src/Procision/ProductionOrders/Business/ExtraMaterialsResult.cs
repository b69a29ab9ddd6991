/*
 * Immutable result wrapping one flag, fixed at construction, that reports lot synchronization.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    public sealed class ExtraMaterialsResult(bool lotsHaveBeenSynchronized)
    {
        public bool LotsHaveBeenSynchronized { get; } = lotsHaveBeenSynchronized;
    }
}
