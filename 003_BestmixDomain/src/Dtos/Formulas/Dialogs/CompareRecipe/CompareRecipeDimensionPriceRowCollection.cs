/*
 * Observable list of comparison price rows; the second constructor fills it from any sequence
 * through AddRange when it is built.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
  public class CompareRecipeDimensionPriceRowCollection : NorrorelObservableCollection<CompareRecipeDimensionPriceRow>
  {
    public CompareRecipeDimensionPriceRowCollection()
    {
    }

    public CompareRecipeDimensionPriceRowCollection(IEnumerable<CompareRecipeDimensionPriceRow> items) =>
      AddRange(items);
  }
}
