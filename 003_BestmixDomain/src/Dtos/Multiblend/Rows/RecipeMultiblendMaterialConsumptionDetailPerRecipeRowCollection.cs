/*
 * Holds per-recipe consumption detail rows in a NorrorelObservableCollection. It can be created
 * empty or pre-filled from an existing sequence, which the second constructor passes to the base
 * AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection :
        NorrorelObservableCollection<RecipeMultiblendMaterialConsumptionDetailPerRecipeRow>
    {
        public RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection()
        {
        }

        public RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection(
            IEnumerable<RecipeMultiblendMaterialConsumptionDetailPerRecipeRow> items)
        {
            AddRange(items);
        }
    }
}
