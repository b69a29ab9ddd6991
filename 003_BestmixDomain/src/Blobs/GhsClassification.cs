/*
 * Links one ingredient to a set of library text ids in a GHS classification blob, with the
 * ingredient id as the domain key. The constructor starts Texts as an empty collection for the
 * Library domain type, so a new instance never has null Texts. Changing the ingredient id notifies
 * the key, the resolved ingredient and the id.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Blobs
{
    public class GhsClassification : BlobValue
    {
        private int ingredientId;
        private EntityIdBlobCollection texts;

        public GhsClassification()
        {
            // Goes through the property setter, which sees the change from null to a new
            // collection and raises a notification.
            Texts = new EntityIdBlobCollection(BestmixDomainType.Library);
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientId);

        [JsonProperty("IngId")]
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Ingredient))]
        public int IngredientId
        {
            get { return ingredientId; }
            set
            {
                if (ingredientId == value)
                {
                    return;
                }

                ingredientId = value;
                // DomainKey and Ingredient both come from IngredientId, so both are notified along
                // with it.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => IngredientId);
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        [JsonProperty("T")]
        [DatabaseField]
        public EntityIdBlobCollection Texts
        {
            get
            {
                return texts;
            }

            set
            {
                // object.Equals uses reference equality unless the collection type overrides
                // Equals, so assigning the same instance again is ignored.
                if (object.Equals(texts, value))
                {
                    return;
                }

                texts = value;
                NotifyOfPropertyChange(() => Texts);
            }
        }
    }
}
