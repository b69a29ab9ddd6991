/*
 * Keeps deviation recipe overview rows in an observable collection, which can start empty or be
 * filled from a supplied sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    public class DeviationRecipeOverviewRowCollection : NorrorelObservableCollection<DeviationRecipeOverviewRow>
    {
        public DeviationRecipeOverviewRowCollection()
        {
        }

        public DeviationRecipeOverviewRowCollection(IEnumerable<DeviationRecipeOverviewRow> items)
        {
            // Loads every supplied row through the inherited AddRange.
            base.AddRange(items);
        }
    }
}
