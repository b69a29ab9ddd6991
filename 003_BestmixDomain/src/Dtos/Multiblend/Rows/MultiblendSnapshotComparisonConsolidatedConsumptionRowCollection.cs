/*
 * Observable collection type for consolidated consumption comparison rows. It can be created empty
 * or filled from a sequence through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection : NorrorelObservableCollection<MultiblendSnapshotComparisonConsolidatedConsumptionRow>
    {
        public MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection()
        {
            
        }

        public MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection(
            IEnumerable<MultiblendSnapshotComparisonConsolidatedConsumptionRow> items)
        {
            AddRange(items);
        }
    }
}
