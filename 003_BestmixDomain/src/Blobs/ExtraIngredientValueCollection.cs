/*
 * Collection type for ExtraIngredientValue entries that adds nothing beyond the
 * BlobValueCollection base and its two constructors.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class ExtraIngredientValueCollection : BlobValueCollection<ExtraIngredientValue>
    {
        public ExtraIngredientValueCollection(IEnumerable<ExtraIngredientValue> content) : base(content) { }
        public ExtraIngredientValueCollection() { }
    }
}
