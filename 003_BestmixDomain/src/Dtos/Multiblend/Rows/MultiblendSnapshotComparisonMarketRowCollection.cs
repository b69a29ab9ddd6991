/*
 * Observable collection of market comparison rows. The second constructor fills it through
 * AddRange from any given sequence, and the parameterless one starts it empty.
 */
using Norrorel.Framework.Core;
using JetBrains.Annotations;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

[PublicAPI]
public class MultiblendSnapshotComparisonMarketRowCollection : NorrorelObservableCollection<MultiblendSnapshotComparisonMarketRow>
{
    #region constructors

    public MultiblendSnapshotComparisonMarketRowCollection()
    {
    }

    public MultiblendSnapshotComparisonMarketRowCollection(IEnumerable<MultiblendSnapshotComparisonMarketRow> items)
    {
        AddRange(items);
    }

    #endregion
}
