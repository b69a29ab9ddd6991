/*
 * Typed observable collection of consolidated per-recipe material detail rows, which starts either
 * empty or filled from a given sequence of rows.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection : NorrorelObservableCollection<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow>
    {
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection() { }

        /// <summary>
        /// Fills the new collection by passing the given rows to the base class's AddRange.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection(IEnumerable<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow> items)
        {
            AddRange(items);
        }
    }
}
