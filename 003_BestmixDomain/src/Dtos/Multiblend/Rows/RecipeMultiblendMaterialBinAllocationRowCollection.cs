/*
 * Holds material bin allocation rows and finds one by material and site. Find builds a throwaway
 * row carrying the material id, material type name and site id. It uses that row's DomainKey to
 * call GetByDomainKey, so no row is added to the collection.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialBinAllocationRowCollection : OverwritableCollection<RecipeMultiblendMaterialBinAllocationRow>
    {
        public RecipeMultiblendMaterialBinAllocationRowCollection()
        {
        }

        public RecipeMultiblendMaterialBinAllocationRowCollection(IEnumerable<RecipeMultiblendMaterialBinAllocationRow> items)
        {
            AddRange(items);
        }

        public RecipeMultiblendMaterialBinAllocationRow Find(NorrorelTypedId materialTypedId, int siteId)
        {
            // The probe row sets only the fields Find receives; its other properties keep their
            // defaults.
            var bin = new RecipeMultiblendMaterialBinAllocationRow
            {
                Id = materialTypedId.Id,
                MaterialTypeName = materialTypedId.DomainTypeName,
                SiteId = siteId
            };
            return GetByDomainKey(bin.DomainKey);
        }
    }
}
