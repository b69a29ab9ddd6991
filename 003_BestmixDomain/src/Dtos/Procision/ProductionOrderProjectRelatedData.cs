/*
 * Keeps the project's participating production order ids together with the approved-or-archived
 * ids. Both sets are emptied together by Reset, and a removed order leaves both in a single call.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderProjectRelatedData
    {
        public ProductionOrderProjectRelatedData()
        {
            ParticiptatingProductionOrderIds = new HashSet<int>();
            // Uses the framework's NorrorelNotifyingHashSetOnIsEmptyChanged type, while the
            // participating ids use a plain HashSet.
            ApprovedOrArchivedProductionOrderIds = new NorrorelNotifyingHashSetOnIsEmptyChanged<int>();
        }

        public HashSet<int> ParticiptatingProductionOrderIds { get; }
        public NorrorelNotifyingHashSetOnIsEmptyChanged<int> ApprovedOrArchivedProductionOrderIds { get; }

        public void Reset()
        {
            ParticiptatingProductionOrderIds.Clear();
            ApprovedOrArchivedProductionOrderIds.Clear();
        }

        /// <summary>
        /// Drops the id from both sets; for the plain HashSet, an id that is not present is simply
        /// ignored.
        /// </summary>
        public void OnAfterProductionOrderRemoved(int productionOrderId)
        {
            ParticiptatingProductionOrderIds.Remove(productionOrderId);
            ApprovedOrArchivedProductionOrderIds.Remove(productionOrderId);
        }
    }
}
