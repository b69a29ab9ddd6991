/*
 * Holds DeviationRecipeConsolidatedCompositionRow items in an observable collection; the
 * parameterless constructor starts it empty, and the other copies a sequence in through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    public class DeviationRecipeConsolidatedCompositionRowCollection : NorrorelObservableCollection<DeviationRecipeConsolidatedCompositionRow>
    {
        public DeviationRecipeConsolidatedCompositionRowCollection()
        {
        }

        public DeviationRecipeConsolidatedCompositionRowCollection(IEnumerable<DeviationRecipeConsolidatedCompositionRow> items)
        {
            AddRange(items);
        }
    }
}
