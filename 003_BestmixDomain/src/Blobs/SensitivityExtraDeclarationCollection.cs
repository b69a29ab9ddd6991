/*
 * Typed collection of extra declaration sensitivity rows, with a filter that drops rows carrying
 * no cost value.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityExtraDeclarationCollection:BlobValueCollection<SensitivityExtraDeclaration>
    {
        public SensitivityExtraDeclarationCollection()
        {
        }

        public SensitivityExtraDeclarationCollection(IEnumerable<SensitivityExtraDeclaration> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<SensitivityExtraDeclaration> WithoutEmpty()
        {
            // Keeps a row if any of CostUnit, CostFrom or CostTill is non-null. An empty source
            // gives an empty collection.
            return new SensitivityExtraDeclarationCollection( this.Where(x => x.CostUnit != null || x.CostFrom != null || x.CostTill != null ) );
        }
    }
}
