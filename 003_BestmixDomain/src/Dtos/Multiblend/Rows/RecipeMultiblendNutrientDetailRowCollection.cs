/*
 * Observable collection of nutrient detail rows: it starts empty, or is filled by passing the
 * given rows to AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendNutrientDetailRowCollection : NorrorelObservableCollection<RecipeMultiblendNutrientDetailRow>
    {
        public RecipeMultiblendNutrientDetailRowCollection()
        {
        }

        public RecipeMultiblendNutrientDetailRowCollection(IEnumerable<RecipeMultiblendNutrientDetailRow> items)
        {
            AddRange(items);
        }
    }
}
