/*
 * TrackerChanged payload for ProductionOrderChanges, holding the current and previous masks.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Procision
{
    public class ProductionOrderChangedEventArgs : ChangesTrackerEventArgsBase<ProductionOrderChanges>
    {
        public ProductionOrderChangedEventArgs()
            : base()
        {
        }       
    }
}
