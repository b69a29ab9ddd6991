/*
 * Step tracker over ProductionOrderProjectPhase; its only override wraps each transition's new and
 * old phase into the event args for ValueChanged.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Procision
{
    public class ProductionOrderProjectPhaseTracker : SequenceStepTrackerBase<ProductionOrderProjectPhase, ProductionOrderProjectPhaseChangedEventArgs>
    {
        protected override ProductionOrderProjectPhaseChangedEventArgs CreateEventArgs(ProductionOrderProjectPhase newValue, ProductionOrderProjectPhase oldValue)
        {
            return new ProductionOrderProjectPhaseChangedEventArgs(newValue, oldValue);
        }
    }
}
