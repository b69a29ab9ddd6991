/*
 * Keyed collection of consolidated material consumption overview rows. Find looks up a row by
 * material, site and constraint type, building the key with the row class's own DomainKey logic.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
  public class RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection : 
    OverwritableCollection<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow>
  {
    public RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection()
    {
    }

    public RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection(IEnumerable<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow> items)
    {
      AddRange(items);
    }

    public RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow Find(NorrorelTypedId materialTypedId, int siteId, MultiblendGlobalConstraintType constraintType)
    {
      // Builds a throwaway row only to obtain its key. DimensionId is left null, so Find always
      // produces the dimensionless form of the key before passing it to GetByDomainKey.
      string domainKey = new RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow()
      {
        Id = materialTypedId.Id,
        MaterialTypeName = materialTypedId.DomainTypeName,
        SiteId = siteId,
        ConstraintTypeName = constraintType.Name
      }.DomainKey;
      return GetByDomainKey(domainKey);
    }
  }
}
