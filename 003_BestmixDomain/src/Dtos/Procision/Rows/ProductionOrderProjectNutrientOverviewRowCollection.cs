/*
 * Observable collection of nutrient overview rows. The second constructor fills it from any
 * sequence of rows through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public class ProductionOrderProjectNutrientOverviewRowCollection : NorrorelObservableCollection<ProductionOrderProjectNutrientOverviewRow>
{
  public ProductionOrderProjectNutrientOverviewRowCollection() { }
  public ProductionOrderProjectNutrientOverviewRowCollection(IEnumerable<ProductionOrderProjectNutrientOverviewRow> items)
  {
    AddRange(items);
  }

}
