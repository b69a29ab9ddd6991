/*
 * Holds DeviationRecipeCompositionRow items in an observable collection; one constructor starts it
 * empty and the other fills it from a sequence through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    public class DeviationRecipeCompositionRowCollection : NorrorelObservableCollection<DeviationRecipeCompositionRow>
    {
        public DeviationRecipeCompositionRowCollection()
        {
        }

        public DeviationRecipeCompositionRowCollection(IEnumerable<DeviationRecipeCompositionRow> items)
        {
            AddRange(items);
        }
    }
}
