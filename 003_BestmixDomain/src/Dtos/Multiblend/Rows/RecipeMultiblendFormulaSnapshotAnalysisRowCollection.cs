/*
 * Observable collection of snapshot analysis rows. It starts empty, or it is filled from any
 * sequence through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendFormulaSnapshotAnalysisRowCollection : NorrorelObservableCollection<RecipeMultiblendFormulaSnapshotAnalysisRow>
    {
        public RecipeMultiblendFormulaSnapshotAnalysisRowCollection() { }

        public RecipeMultiblendFormulaSnapshotAnalysisRowCollection(IEnumerable<RecipeMultiblendFormulaSnapshotAnalysisRow> items) =>
            AddRange(items);

    }
}
