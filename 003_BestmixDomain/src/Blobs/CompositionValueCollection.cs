using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs
{
    public class CompositionValueCollection : BlobValueCollection<CompositionValue>
    {
        public CompositionValueCollection()
        {

        }

        public CompositionValueCollection(IEnumerable<CompositionValue> content) : base(content)
        {
        }

        public override BlobValueCollection<CompositionValue> WithoutEmpty()
        {
            // Keeps only entries with an AmountOnBase; an empty collection yields an empty result.
            return new CompositionValueCollection(this.Where(x => x.AmountOnBase.HasValue));
        }

        private readonly Dictionary<string, object> _blockDataByDomainKey = new();

        /// <summary>
        /// Sets the block data of the entry with this domain key; null clears it.
        /// </summary>
        public void AddOrUpdateBlockData(string domainKey, object blockData)
        {
            if (blockData == null)
            {
                _blockDataByDomainKey.Remove(domainKey);
                return;
            }

            _blockDataByDomainKey[domainKey] = blockData;
        }

        public CompositionValue Find(NorrorelTypedId materialTypedId, bool isConcentrate = false)
        {
            // Builds a throwaway value only to get the same domain key an inserted entry would
            // have.
            return GetByDomainKey(new CompositionValue(materialTypedId, isConcentrate).DomainKey);
        }

        public CompositionValue Find(string materialTypeName, int id, bool isConcentrate = false)
        {
            return this.GetByDomainKey(new CompositionValue(materialTypeName, id, isConcentrate).DomainKey);
        }

        /// <summary>
        /// Updated so that insertions done with CreateCompositionValue
        /// can also be found with GetByDomainKey where domainKey contains only the id
        /// </summary>
        public override CompositionValue GetByDomainKey(string domainKey)
        {
            if (domainKey.Contains(Constants.DOMAINKEYSEPARATOR))
                return base.GetByDomainKey(domainKey);

            // A key without the separator must be a bare integer; Convert.ToInt32 throws
            // FormatException on any other text and returns 0 for null.
            var id = Convert.ToInt32(domainKey);

            // Assuming most compositions are on ingredient level
            return this.SingleOrDefault(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name && x.Id == id);
        }
    }
}
