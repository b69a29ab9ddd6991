/*
 * Sealed step tracker over ProductionOrderInitializationPhase. The base handles ordering and
 * locking, and this class only builds the event args from each new and old phase.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Procision
{
    public sealed class ProductionOrderInitializationPhaseTracker : SequenceStepTrackerBase<ProductionOrderInitializationPhase, ProductionOrderInitializationPhaseChangedEventArgs>
    {
        protected override ProductionOrderInitializationPhaseChangedEventArgs CreateEventArgs(ProductionOrderInitializationPhase newValue, ProductionOrderInitializationPhase oldValue)
        {
            return new ProductionOrderInitializationPhaseChangedEventArgs(newValue, oldValue);
        }
    }
}
