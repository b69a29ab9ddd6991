/*
 * A collection of AlternativeSetOverlaysValue items with lookup by alternative set id, which works
 * by building that item's domain key.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class AlternativeSetOverlaysCollection : BlobValueCollection<AlternativeSetOverlaysValue>
    {
        public AlternativeSetOverlaysCollection()
        {
        }

        public AlternativeSetOverlaysCollection(AlternativeSetOverlaysCollection alternativeSetOverlaysCollection) : base(alternativeSetOverlaysCollection)
        {
        }

        /// <summary>
        /// A null id returns null; otherwise a temporary value with that Id gives the domain key,
        /// so the lookup matches however the stored items build their keys.
        /// </summary>
        public AlternativeSetOverlaysValue GetByAlternativeSetId(int? alternativeSetId)
        {
            if (!alternativeSetId.HasValue)
                return null;

            var domainKey = new AlternativeSetOverlaysValue { Id = alternativeSetId.Value }.DomainKey;
            return GetByDomainKey(domainKey);
        }
    }


}
