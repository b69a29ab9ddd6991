/*
 * Ties a product id to a recipe id and a product master id; all three are plain integers that read
 * 0 until set.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing
{
    public class SwingSubProductLink
    {
        public int ProductId { get; set; }

        public int RecipeId { get; set; }

        public int ProductMasterId { get; set; }
    }
}
