/*
 * Collection of per-lot optimisation entries, with lookups by lot id and a filter that keeps only
 * the entries holding some option.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
	public sealed class ProductionOrderOptimizationInfoCollection : BlobValueCollection<ProductionOrderOptimizationInfo>
    {
		public ProductionOrderOptimizationInfoCollection()
        {
        }

		public ProductionOrderOptimizationInfoCollection(IEnumerable<ProductionOrderOptimizationInfo> content) : base(content)
		{
        }

        /// <summary>
        /// Builds a new collection from the entries whose IsNotEmpty is true; this collection is
        /// not modified.
        /// </summary>
        public override BlobValueCollection<ProductionOrderOptimizationInfo> WithoutEmpty() => new ProductionOrderOptimizationInfoCollection(this.Where(info => info.IsNotEmpty));

		public ProductionOrderOptimizationInfo Find(NorrorelTypedId materialTypedId)
		{
			return Find(materialTypedId.Id);
		}

		public ProductionOrderOptimizationInfo Find(int lotId)
		{
			// A temporary entry built with the given id produces a domain key in the same format
			// the stored entries use.
			return GetByDomainKey(new ProductionOrderOptimizationInfo(lotId).DomainKey);
		}
	}
}
