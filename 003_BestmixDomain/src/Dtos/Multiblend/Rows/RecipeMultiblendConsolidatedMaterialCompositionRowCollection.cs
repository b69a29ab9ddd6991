/*
 * Observable collection of consolidated material composition rows for a multiblend recipe. The
 * parameterless constructor starts it empty, and the other fills it from a sequence of production
 * order composition rows through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
  public class RecipeMultiblendConsolidatedMaterialCompositionRowCollection : NorrorelObservableCollection<RecipeMultiblendConsolidatedMaterialCompositionRow>
  {
    public RecipeMultiblendConsolidatedMaterialCompositionRowCollection()
    {
    }

    public RecipeMultiblendConsolidatedMaterialCompositionRowCollection(IEnumerable<ProductionOrderMaterialCompositionRow> items)
    {
      AddRange(items);
    }
  }
}
