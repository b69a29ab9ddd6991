/*
 * Observable collection of nutrient overview rows, built empty or filled at construction by
 * passing the given rows to AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendNutrientOverviewRowCollection : NorrorelObservableCollection<RecipeMultiblendNutrientOverviewRow>
    {
        public RecipeMultiblendNutrientOverviewRowCollection()
        {
        }

        public RecipeMultiblendNutrientOverviewRowCollection(IEnumerable<RecipeMultiblendNutrientOverviewRow> items)
        {
            AddRange(items);
        }
    }
}
