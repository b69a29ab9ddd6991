/*
 * Holds compare-recipe analysis rows in an observable collection, which starts either empty or
 * filled from a given sequence of rows.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// Een <see cref="CompareRecipeAnalysisRowCollection"/> bevat een verzameling aan <see cref="CompareRecipeAnalysisRow"/>.
    /// </summary>
    public class CompareRecipeAnalysisRowCollection : NorrorelObservableCollection<CompareRecipeAnalysisRow>
    {
        public CompareRecipeAnalysisRowCollection()
        {
        }

        /// <summary>
        /// Passes items to the base AddRange, so the collection starts out holding those rows.
        /// </summary>
        public CompareRecipeAnalysisRowCollection(IEnumerable<CompareRecipeAnalysisRow> items)
        {
            AddRange(items);
        }
    }
}
