/*
 * Observable collection type for detail-per-recipe rows, adding only an empty constructor and one
 * that fills the collection from an existing sequence through the base class.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;


namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendExternalRatioDetailPerRecipeRowCollection : NorrorelObservableCollection<RecipeMultiblendExternalRatioDetailPerRecipeRow>
    {
        public RecipeMultiblendExternalRatioDetailPerRecipeRowCollection()
        {
        }

        public RecipeMultiblendExternalRatioDetailPerRecipeRowCollection(IEnumerable<RecipeMultiblendExternalRatioDetailPerRecipeRow> items)
            : base(items)
        {
        }
    }
}
