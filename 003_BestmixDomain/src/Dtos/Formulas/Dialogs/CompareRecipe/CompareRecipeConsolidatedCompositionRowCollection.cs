/*
 * Holds CompareRecipeConsolidatedCompositionRow items in a NorrorelObservableCollection. It can be
 * created empty, or filled at construction through AddRange from any sequence of such rows.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeConsolidatedCompositionRowCollection : NorrorelObservableCollection<CompareRecipeConsolidatedCompositionRow>
    {
        #region ctor and Clone

        public CompareRecipeConsolidatedCompositionRowCollection()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public CompareRecipeConsolidatedCompositionRowCollection(IEnumerable<CompareRecipeConsolidatedCompositionRow> items)
        {
            AddRange(items);
        }

        #endregion
    }
}
