/*
 * Observable collection of parameter comparison rows; besides the empty constructor, one fills it
 * from any sequence with a single AddRange call.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeResultParametersRowCollection : NorrorelObservableCollection<CompareRecipeResultParametersRow>
    {
        public CompareRecipeResultParametersRowCollection() { }
        public CompareRecipeResultParametersRowCollection(IEnumerable<CompareRecipeResultParametersRow> items)
        {
            AddRange(items);
        }
    }
}
