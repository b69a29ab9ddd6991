/*
 * Holds CompareRecipeCompositionRow items in a NorrorelObservableCollection. It can be created
 * empty, or filled at construction through AddRange from any sequence of rows.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeCompositionRowCollection : NorrorelObservableCollection<CompareRecipeCompositionRow>
    {
        #region ctor and Clone

        public CompareRecipeCompositionRowCollection()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public CompareRecipeCompositionRowCollection(IEnumerable<CompareRecipeCompositionRow> items)
        {
            AddRange(items);
        }

        #endregion
    }
}
