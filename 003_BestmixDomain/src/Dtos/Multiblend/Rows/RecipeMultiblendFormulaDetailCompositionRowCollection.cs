/*
 * Observable collection of detail composition rows. The parameterless constructor starts it empty,
 * and the other fills it from any sequence through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendFormulaDetailCompositionRowCollection : NorrorelObservableCollection<RecipeMultiblendFormulaDetailCompositionRow>
    {
        public RecipeMultiblendFormulaDetailCompositionRowCollection() { }

        public RecipeMultiblendFormulaDetailCompositionRowCollection(IEnumerable<RecipeMultiblendFormulaDetailCompositionRow> items) => AddRange(items);
    }
}
