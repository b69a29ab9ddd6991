/*
 * Observable collection of comparison recipe rows. The second constructor fills it from any
 * sequence through the inherited AddRange; the parameterless one starts empty.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class MultiblendSnapshotComparisonRecipeRowCollection
        : NorrorelObservableCollection<MultiblendSnapshotComparisonRecipeRow>
    {
        #region Constructors

        public MultiblendSnapshotComparisonRecipeRowCollection()
        {
        }

        public MultiblendSnapshotComparisonRecipeRowCollection(IEnumerable<MultiblendSnapshotComparisonRecipeRow> items)
        {
            AddRange(items);
        }

        #endregion
    }
}
