/*
 * Observable list of CompareRecipeDeclarationRow objects; the parameterless constructor starts it
 * empty, and the other fills it from a sequence through the base AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;


namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeDeclarationRowCollection : NorrorelObservableCollection<CompareRecipeDeclarationRow>
    {
        public CompareRecipeDeclarationRowCollection()
        {
        }

        public CompareRecipeDeclarationRowCollection(IEnumerable<CompareRecipeDeclarationRow> items)
        {
            AddRange(items);
        }
    }
}
