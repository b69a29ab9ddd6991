/*
 * Collection of name system ingredient overlays; the second constructor adds the given overlays in
 * their enumeration order through AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class NameSystemIngredientOverlayValueCollection : BlobValueCollection<NameSystemIngredientOverlayValue>
    {
        public NameSystemIngredientOverlayValueCollection()
        {
        }

        public NameSystemIngredientOverlayValueCollection(IEnumerable<NameSystemIngredientOverlayValue> nameSystemIngredientOverlayValues)
        {
            AddRange(nameSystemIngredientOverlayValues);
        }
    }
}
