/*
 * Dirty-bit tracker for ProductionOrderChanges that inherits all of its behaviour.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Procision
{
    public class ProductionOrderTracker : ChangesTrackerBase<ProductionOrderChanges, ProductionOrderChangedEventArgs>
    {
    }
}
