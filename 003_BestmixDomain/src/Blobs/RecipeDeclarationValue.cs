/*
 * Holds one declaration set's entry in a recipe's declaration settings: it is keyed only by
 * DeclarationSetId and carries that set's composition values, serialized as "DSId" and "Values".
 * Changing the id also raises change notices for the members computed from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class RecipeDeclarationValue : BlobValue
    {
        public RecipeDeclarationValue(int declarationSetId) : this()
        {
            DeclarationSetId = declarationSetId;
        }

        public RecipeDeclarationValue() : base()
        {
            // Starts with an empty collection so a new value never exposes a null list to callers
            // that iterate it.
            RecipeDeclarationCompositionValues = new OverwritableCollection<RecipeDeclarationCompositionValue>();
        }
        [JsonIgnore]
        public override string DomainKey
        {
            // The key depends only on the id, so a throwaway value built from an id yields the key
            // needed for lookup.
            get { return OverwritableObject.CreateDomainKey(DeclarationSetId); }
        }

        private int dsId;
        [DomainKeyField(1)]
        [DatabaseField]
        [JsonProperty("DSId")]
        public int DeclarationSetId
        {
            get { return dsId; }
            set
            {
                // Assigning the same id returns early, sending no notifications.
                if(dsId == value)
                    return;
                dsId = value;
                // DomainKey and DeclarationSet are both computed from the id, so they are notified
                // as stale too.
                this.NotifyOfPropertyChange(() => DomainKey);
                this.NotifyOfPropertyChange(() => DeclarationSet);
                this.NotifyOfPropertyChange(() => DeclarationSetId);
            }
        }

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet
        {
            get { return GetListObject<ListDeclarationSet>(DeclarationSetId, true); }
        }

        private OverwritableCollection<RecipeDeclarationCompositionValue> values;
        [DatabaseField]
        [JsonProperty("Values")]
        public OverwritableCollection<RecipeDeclarationCompositionValue> RecipeDeclarationCompositionValues
        {
            get { return values; }
            set
            {
                // An equal collection returns early, so no change notice is raised.
                if(Equals(values, value))
                    return;
                values = value;
                this.NotifyOfPropertyChange(() => RecipeDeclarationCompositionValues);
            }
        }
     }
}
