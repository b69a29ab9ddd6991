/*
 * Observable collection of transfer rows; the second constructor fills it from an existing
 * sequence through AddRange instead of starting empty.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialStockDetailTransferRowCollection : NorrorelObservableCollection<RecipeMultiblendMaterialStockDetailTransferRow>
    {
        public RecipeMultiblendMaterialStockDetailTransferRowCollection()
        {
        }

        public RecipeMultiblendMaterialStockDetailTransferRowCollection(System.Collections.Generic.IEnumerable<RecipeMultiblendMaterialStockDetailTransferRow> items)
        {
            AddRange(items);
        }
    }
}
