/*
 * Observable collection of snapshot comparison rows; the seeding constructor passes the items
 * straight to the base collection constructor instead of adding them afterwards.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderSnapshotComparisonAnalysisRowCollection : NorrorelObservableCollection<ProductionOrderSnapshotComparisonAnalysisRow>
    {
        
        public ProductionOrderSnapshotComparisonAnalysisRowCollection() { }

        public ProductionOrderSnapshotComparisonAnalysisRowCollection(IEnumerable<ProductionOrderSnapshotComparisonAnalysisRow> items) : base(items)
        {
        }

    }
}
