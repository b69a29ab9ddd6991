/*
 * Holds a formula project's external-material constraints addressed by domain key. It offers
 * lookup by key parts and a copy that drops entries without a defined restriction.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
	public class FormulaProjectExternalMaterialConstraintCollection :
		BlobValueCollection<FormulaProjectExternalMaterialConstraint>
	{
		public FormulaProjectExternalMaterialConstraintCollection()
		{
		}

		public FormulaProjectExternalMaterialConstraintCollection(
			IEnumerable<FormulaProjectExternalMaterialConstraint> constraints) => AddRange(constraints);

		/// <summary>
		/// Builds a temporary constraint only to compute its DomainKey, so lookup keys match the
		/// stored items' keys exactly.
		/// </summary>
		public FormulaProjectExternalMaterialConstraint Find(int id, int siteId, int? dimensionId) =>
			GetByDomainKey(new FormulaProjectExternalMaterialConstraint(id, siteId, dimensionId).DomainKey);

		public override BlobValueCollection<FormulaProjectExternalMaterialConstraint> WithoutEmpty() =>
			new FormulaProjectExternalMaterialConstraintCollection(this.Where(x => x.HasValue));
	}
}
