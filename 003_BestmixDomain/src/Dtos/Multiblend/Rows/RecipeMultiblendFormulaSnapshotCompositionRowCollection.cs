/*
 * Observable collection of snapshot composition rows. It starts empty, or it passes the items to
 * the two-argument AddRange with null as the second argument.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendFormulaSnapshotCompositionRowCollection : NorrorelObservableCollection<RecipeMultiblendFormulaSnapshotCompositionRow>
    {
        public RecipeMultiblendFormulaSnapshotCompositionRowCollection() { }

        public RecipeMultiblendFormulaSnapshotCompositionRowCollection(IEnumerable<RecipeMultiblendFormulaSnapshotCompositionRow> items) =>
            AddRange(items, null);
    }
}
