/*
 * Typed collection of external material sensitivity rows. WithoutEmpty filters out rows that have
 * no cost value set.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityExternalMaterialCollection:BlobValueCollection<SensitivityExternalMaterial>
    {
        public SensitivityExternalMaterialCollection()
        {
        }

        public SensitivityExternalMaterialCollection(IEnumerable<SensitivityExternalMaterial> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<SensitivityExternalMaterial> WithoutEmpty()
        {
            // A row with CostUnit 1.5 and the other two null stays, and a row with all three null
            // is dropped. The source collection is not modified.
            return new SensitivityExternalMaterialCollection( this.Where(x => x.CostUnit != null || x.CostFrom != null || x.CostTill != null ) );
        }
    }
}
