/*
 * Holds the SwingReference values for one ingredient, identified by IngredientId.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.References
{
    public class SwingIngredientReference
    {
        public int IngredientId { get; set; }
        /// <summary>
        /// Computed on each read and not serialized; it pairs the Ingredient domain type with
        /// IngredientId, the id that GetMaterialReference matches in its Ingredient case.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(BestmixDomainType.Ingredient, IngredientId);
        public SwingReference SwingReference { get; set;}
    }
}
