/*
 * A collection type for per-recipe detail rows, derived from NorrorelObservableCollection; it can
 * be created empty or filled at construction from an existing sequence of rows.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Rows;

using System.Collections.Generic;
using Norrorel.Framework.Core;

public class RecipeMultiblendExternalSumDetailPerRecipeRowCollection : NorrorelObservableCollection<RecipeMultiblendExternalSumDetailPerRecipeRow>
{
    public RecipeMultiblendExternalSumDetailPerRecipeRowCollection()
    {
    }

    public RecipeMultiblendExternalSumDetailPerRecipeRowCollection(IEnumerable<RecipeMultiblendExternalSumDetailPerRecipeRow> items)
        : base(items)
    {
    }
}
