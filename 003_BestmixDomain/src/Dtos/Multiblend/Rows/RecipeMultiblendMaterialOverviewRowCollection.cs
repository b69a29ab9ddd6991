/*
 * Holds multiblend material overview rows and finds one by material, site and constraint type,
 * using the domain key that the row type itself derives.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public class RecipeMultiblendMaterialOverviewRowCollection
    : OverwritableCollection<RecipeMultiblendMaterialOverviewRow>
{
    public RecipeMultiblendMaterialOverviewRowCollection() { }

    public RecipeMultiblendMaterialOverviewRowCollection(
        IEnumerable<RecipeMultiblendMaterialOverviewRow> items)
    {
        AddRange(items);
    }

    /// <summary>
    /// Finds the row matching the given material, site and constraint type.
    /// </summary>
    public RecipeMultiblendMaterialOverviewRow Find(NorrorelTypedId materialTypedId, int siteId, MultiblendGlobalConstraintType constraintType)
    {
        // A temporary row is filled with the four lookup inputs only to read its DomainKey, so the
        // key is built the same way as for rows already in the collection.
        var domainKey = new RecipeMultiblendMaterialOverviewRow
        {
            Id = materialTypedId.Id,
            MaterialTypeName = materialTypedId.DomainTypeName,
            SiteId = siteId,
            ConstraintTypeName = constraintType.Name
        }.DomainKey;

        // Whatever the keyed lookup yields is returned unchanged.
        var item = GetByDomainKey(domainKey);

        return item;
    }
}
