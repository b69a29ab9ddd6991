/*
 * Collection type for comparison rows, which can start empty or be filled from any sequence of
 * rows in one AddRange call.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeDimensionCompositionRowCollection : NorrorelObservableCollection<CompareRecipeDimensionCompositionRow>
    {
        public CompareRecipeDimensionCompositionRowCollection() {}

        public CompareRecipeDimensionCompositionRowCollection(IEnumerable<CompareRecipeDimensionCompositionRow> rows) 
        {
            AddRange(rows);
        }
    }
}
