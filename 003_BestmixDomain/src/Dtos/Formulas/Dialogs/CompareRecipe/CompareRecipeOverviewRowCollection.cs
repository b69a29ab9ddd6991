/*
 * Observable collection type for compare-recipe overview rows, with only a parameterless
 * constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeOverviewRowCollection : NorrorelObservableCollection<CompareRecipeOverviewRow>
    {
        public CompareRecipeOverviewRowCollection() { }
    }
}
