/*
 * Typed collection of internal material sensitivity rows. WithoutEmpty keeps only rows that have
 * some cost value.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityInternalMaterialCollection:BlobValueCollection<SensitivityInternalMaterial>
    {
        public SensitivityInternalMaterialCollection()
        {
        }

        public SensitivityInternalMaterialCollection(IEnumerable<SensitivityInternalMaterial> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<SensitivityInternalMaterial> WithoutEmpty()
        {
            // Only the cost values are checked, so a row with an Id and a sub type name but all
            // three costs null is still dropped.
            return new SensitivityInternalMaterialCollection( this.Where(x => x.CostUnit != null || x.CostFrom != null || x.CostTill != null ) );
        }
    }
}
