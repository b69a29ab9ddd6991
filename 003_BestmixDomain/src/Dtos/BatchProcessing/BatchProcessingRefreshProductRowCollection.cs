/*
 * Observable collection of refresh product rows. The second constructor fills it at once from any
 * sequence through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingRefreshProductRowCollection : NorrorelObservableCollection<BatchProcessingRefreshProductRow>
{
    public BatchProcessingRefreshProductRowCollection()
    {
    }
    public BatchProcessingRefreshProductRowCollection(IEnumerable<BatchProcessingRefreshProductRow> items)
    {
        AddRange(items);
    }
}
