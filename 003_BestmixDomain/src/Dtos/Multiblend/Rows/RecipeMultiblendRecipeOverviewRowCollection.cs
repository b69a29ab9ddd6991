/*
 * Observable collection of multiblend recipe overview rows, optionally filled from a sequence by
 * one AddRange call in the constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public class RecipeMultiblendRecipeOverviewRowCollection : NorrorelObservableCollection<RecipeMultiblendRecipeOverviewRow>
{
    public RecipeMultiblendRecipeOverviewRowCollection()
    {
    }

    public RecipeMultiblendRecipeOverviewRowCollection(IEnumerable<RecipeMultiblendRecipeOverviewRow> items)
    {
        AddRange(items);
    }
}
