/*
 * Immutable pair linking the typed id of an original material to the typed id of its clone.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos
{
    public class MaterialTypedIdMapping
    {
        public MaterialTypedIdMapping(NorrorelTypedId originalTypedId, NorrorelTypedId cloneTypedId)
        {
            OriginalTypedId = originalTypedId;
            CloneTypedId = cloneTypedId;

        }

        public NorrorelTypedId OriginalTypedId { get; }

        public NorrorelTypedId CloneTypedId { get; }
    }
}
