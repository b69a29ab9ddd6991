/*
 * Keeps FormulaProjectMaterialMarketTransferConstraint entries and finds one by the same five-part
 * domain key the entries compute for themselves.
 */
using System.Linq;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectMaterialMarketTransferConstraintCollection : BlobValueCollection<FormulaProjectMaterialMarketTransferConstraint>
    {
        public FormulaProjectMaterialMarketTransferConstraintCollection() { }
        public FormulaProjectMaterialMarketTransferConstraintCollection(IEnumerable<FormulaProjectMaterialMarketTransferConstraint> constraints)
        {
            this.AddRange(constraints);
        }

        /// <summary>
        /// Builds a temporary constraint only to reuse its DomainKey logic, so the lookup matches
        /// when type name, id, site and both dimensions are equal.
        /// </summary>
        public FormulaProjectMaterialMarketTransferConstraint Find(NorrorelTypedId materialTypedId, int siteId, int fromDimensionId, int toDimensionId)
        {
            return GetByDomainKey(new FormulaProjectMaterialMarketTransferConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, fromDimensionId, toDimensionId).DomainKey);
        }

        /// <summary>
        /// Returns a new collection of the entries whose HasValue is true and leaves this one
        /// unchanged; unused entries are kept, used ones without bounds are dropped.
        /// </summary>
        public override BlobValueCollection<FormulaProjectMaterialMarketTransferConstraint> WithoutEmpty()
        {
            return new FormulaProjectMaterialMarketTransferConstraintCollection(this.Where(x => x.HasValue));
        }
    }
}
