/*
 * Observable list of material-market transfer rows that starts either empty or filled in one step
 * from any given sequence through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialMarketDetailTransferRowCollection : NorrorelObservableCollection<RecipeMultiblendMaterialMarketDetailTransferRow>
    {
        public RecipeMultiblendMaterialMarketDetailTransferRowCollection()
        {
        }

        public RecipeMultiblendMaterialMarketDetailTransferRowCollection(IEnumerable<RecipeMultiblendMaterialMarketDetailTransferRow> items)
        {
            this.AddRange(items);
        }
    }
}
