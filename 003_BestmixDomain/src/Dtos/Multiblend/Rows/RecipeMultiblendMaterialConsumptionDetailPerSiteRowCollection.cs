/*
 * Holds per-site consumption detail rows in a NorrorelObservableCollection. It can be created
 * empty or pre-filled from an existing sequence through the base AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection :
        NorrorelObservableCollection<RecipeMultiblendMaterialConsumptionDetailPerSiteRow>
    {
        public RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection()
        {
        }

        public RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection(
            IEnumerable<RecipeMultiblendMaterialConsumptionDetailPerSiteRow> items)
        {
            AddRange(items);
        }
    }
}
