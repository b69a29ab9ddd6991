/*
 * Tracks changes across a production order project: the project phase, the set of order ids that
 * have changes, and a change tracker for each order. The tracker map is a ConcurrentDictionary,
 * while the id set is an ordinary HashSet. Reset returns the phase to DataNotInitialized and
 * empties both collections.
 */
using Bestmix.Domain.Trackers.Procision;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderProjectChangeManagement
    {
        public ProductionOrderProjectChangeManagement()
        {
            ProjectPhase = new ProductionOrderProjectPhaseTracker();
            ProductionOrderIdsWithChanges = new HashSet<int>();
            ChangesByProductionOrderId = new ConcurrentDictionary<int, ProductionOrderTracker>();
        }

        public ProductionOrderProjectPhaseTracker ProjectPhase { get; }

        /// <summary>
        /// Get-only collections, so Reset empties the same instances and references held elsewhere
        /// stay valid.
        /// </summary>
        public HashSet<int> ProductionOrderIdsWithChanges { get; }
        public ConcurrentDictionary<int, ProductionOrderTracker> ChangesByProductionOrderId { get; }

        /// <summary>
        /// Clears the phase with the DataNotInitialized value before emptying the id set and the
        /// tracker map.
        /// </summary>
        public void Reset()
        {
            ProjectPhase.ClearDirty(Enums.ProductionOrderProjectPhase.DataNotInitialized);
            ProductionOrderIdsWithChanges.Clear();
            ChangesByProductionOrderId.Clear();
        }
    }
}
