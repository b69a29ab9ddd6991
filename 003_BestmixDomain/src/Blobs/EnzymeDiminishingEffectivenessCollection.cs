/*
 * Typed collection of enzyme diminishing effectiveness values. WithoutEmpty drops entries that
 * carry no protease value.
 */
using System.Linq;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class EnzymeDiminishingEffectivenessCollection : BlobValueCollection<EnzymeDiminishingEffectivenessValue>
    {
        public EnzymeDiminishingEffectivenessCollection()
        { }

        public EnzymeDiminishingEffectivenessCollection(IEnumerable<EnzymeDiminishingEffectivenessValue> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<EnzymeDiminishingEffectivenessValue> WithoutEmpty()
        {
            // An entry is kept when either value is set. For example, one with only
            // NspProteaseOnComposition set stays, and one with both null is dropped. The result is
            // a new collection built through AddRange.
            return new EnzymeDiminishingEffectivenessCollection(this.Where(x => x.NspProteaseOnIngredient != null || x.NspProteaseOnComposition != null));
        }
    }
}
