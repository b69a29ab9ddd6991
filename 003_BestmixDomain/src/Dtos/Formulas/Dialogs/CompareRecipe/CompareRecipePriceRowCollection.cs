/*
 * Observable collection of price comparison rows; the second constructor fills it from any
 * sequence with a single AddRange call.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipePriceRowCollection : NorrorelObservableCollection<CompareRecipePriceRow>
    {
        public CompareRecipePriceRowCollection() { }
        public CompareRecipePriceRowCollection(IEnumerable<CompareRecipePriceRow> items)
        {
            AddRange(items);
        }
    }
}
