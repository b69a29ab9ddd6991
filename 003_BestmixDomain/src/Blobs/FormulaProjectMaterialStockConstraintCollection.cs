/*
 * Keeps stock constraints in a blob collection. Find locates an entry by domain key, building it
 * from a temporary constraint so the key format matches exactly. WithoutEmpty copies only entries
 * whose HasValue is true.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
	public class FormulaProjectMaterialStockConstraintCollection : BlobValueCollection<FormulaProjectMaterialStockConstraint>
	{
		public FormulaProjectMaterialStockConstraintCollection()
		{
		}

		public FormulaProjectMaterialStockConstraintCollection(IEnumerable<FormulaProjectMaterialStockConstraint> constraints)
		{
			this.AddRange(constraints);
		}

		public FormulaProjectMaterialStockConstraint Find(NorrorelTypedId materialTypedId, int siteId, BestmixStockSubType stockType, int? dimensionId)
		{
			// The temporary instance exists only to produce the key. Its subtype and dimension
			// handling match DomainKey exactly.
			return this.GetByDomainKey(new FormulaProjectMaterialStockConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, stockType, dimensionId).DomainKey);
		}

		public override BlobValueCollection<FormulaProjectMaterialStockConstraint> WithoutEmpty()
		{
			// Unused entries, where Use is false, are always kept. Used entries with neither bound
			// are dropped.
			return new FormulaProjectMaterialStockConstraintCollection(this.Where(x => x.HasValue));
		}
	}
}
