/*
 * Holds per-site cost entries and looks them up by site id through the base class's DomainKeyMap.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public sealed class ContractSiteCostCollection : BlobValueCollection<ContractSiteCost>
    {
        public ContractSiteCostCollection()
        {
        }

        public ContractSiteCostCollection(IEnumerable<ContractSiteCost> content)
            : base(content)
        {
        }

        public ContractSiteCost Find(int siteId)
        {
            return this.DomainKeyMap.GetValue(CreateNormalizedDomainKey(siteId));
        }

        public bool TryGetValue(int siteId, out ContractSiteCost value)
        {
            return this.DomainKeyMap.TryGetValue(CreateNormalizedDomainKey(siteId), out value);
        }

        public override BlobValueCollection<ContractSiteCost> WithoutEmpty()
        {
            // Keeps only entries whose Cost has a value. VisualCost is ignored, so an entry with
            // only VisualCost set is dropped.
            return new ContractSiteCostCollection(this.Where(x => x.Cost.HasValue));
        }

        /// <summary>
        /// Builds the key with the same CreateDomainKey call that ContractSiteCost.DomainKey uses,
        /// then applies NormalizeDomainKey. Find and TryGetValue therefore match entries by site id
        /// alone.
        /// </summary>
        private static string CreateNormalizedDomainKey(int siteId)
        {
            return OverwritableObject.CreateDomainKey(siteId).NormalizeDomainKey();
        }
    }
}
