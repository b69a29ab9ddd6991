/*
 * Keeps multiblend formula detail analysis rows in an observable collection, created either empty
 * or already filled from a supplied sequence of rows through the base class's AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendFormulaDetailAnalysisRowCollection : NorrorelObservableCollection<RecipeMultiblendFormulaDetailAnalysisRow>
    {
        public RecipeMultiblendFormulaDetailAnalysisRowCollection()
        {
        }

        public RecipeMultiblendFormulaDetailAnalysisRowCollection(IEnumerable<RecipeMultiblendFormulaDetailAnalysisRow> items)
        {
            AddRange(items);
        }
    }
}
