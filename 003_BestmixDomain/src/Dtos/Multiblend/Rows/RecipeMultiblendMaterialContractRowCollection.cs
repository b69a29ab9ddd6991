using System.Collections.Generic;
using Norrorel.Framework.Core;


namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Collection of contract rows, looked up by the same domain key the rows compute for
    /// themselves.
    /// </summary>
    public class RecipeMultiblendMaterialContractRowCollection : OverwritableCollection<RecipeMultiblendMaterialContractRow>
    {
        public RecipeMultiblendMaterialContractRowCollection()
        {
        }

        public RecipeMultiblendMaterialContractRowCollection(IEnumerable<RecipeMultiblendMaterialContractRow> items)
        {
            this.AddRange(items);
        }

        /// <summary>
        /// Builds a throwaway row only to produce its domain key, so the lookup uses the same key
        /// composition as stored rows.
        /// </summary>
        public RecipeMultiblendMaterialContractRow Find(NorrorelTypedId materialTypedId, int siteId)
        {
            // The typed id's domain type name goes into ContractTypeName, and MaterialTypeName is
            // left unset in this probe key.
            var row = new RecipeMultiblendMaterialContractRow {
                Id = materialTypedId.Id,
                ContractTypeName = materialTypedId.DomainTypeName,
                SiteId = siteId
            };
            return this.GetByDomainKey(row.DomainKey);
        }
    }
}
