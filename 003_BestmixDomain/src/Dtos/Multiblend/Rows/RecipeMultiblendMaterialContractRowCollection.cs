using System.Collections.Generic;
using System.Linq;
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
        /// Matches id, material type and site. The typed id carries no contract subtype, so the
        /// stored rows' domain key, which also holds ContractTypeName, cannot be rebuilt here.
        /// </summary>
        public RecipeMultiblendMaterialContractRow Find(NorrorelTypedId materialTypedId, int siteId)
        {
            // The typed id's domain type name is compared with MaterialTypeName.
            return this.FirstOrDefault(row => row.Id == materialTypedId.Id &&
                                              row.MaterialTypeName == materialTypedId.DomainTypeName &&
                                              row.SiteId == siteId);
        }
    }
}
