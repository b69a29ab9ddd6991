/*
 * Holds consumption detail transfer rows in a NorrorelObservableCollection. It can start empty or
 * be filled from any sequence of rows through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialConsumptionDetailTransferRowCollection :
        NorrorelObservableCollection<RecipeMultiblendMaterialConsumptionDetailTransferRow>
    {
        public RecipeMultiblendMaterialConsumptionDetailTransferRowCollection()
        {
        }

        public RecipeMultiblendMaterialConsumptionDetailTransferRowCollection(
            IEnumerable<RecipeMultiblendMaterialConsumptionDetailTransferRow> items)
        {
            AddRange(items);
        }
    }
}
