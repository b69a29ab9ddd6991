/*
 * Per-animal-type allergen value whose domain key joins the animal type id from the base class
 * with this class's allergen id. Setting the allergen id refreshes the key and the resolved
 * allergen list object, and the display text comes from that resolved allergen.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class AllergenPerSelectedAnimalTypeValue : BasePerSelectedAnimalTypeValue	
    {
        /// <summary>
        /// Key parts are passed in the order animal type, then allergen, which matches the
        /// DomainKeyField(2) position of AllergenId.
        /// </summary>
        public override string DomainKey { get => CreateDomainKey(this.AnimalTypeId, this.AllergenId);}

        private int _allergenId;
        [JsonProperty("AlId")]
        [ProtectedField]
        [DatabaseField]
        [DomainKeyField(2)]
        [RequiredField] public int AllergenId
        {
            get => _allergenId;
            set
            {
                if (_allergenId == value) return;
                _allergenId = value;

                // DomainKey and Allergen are both derived from this id, so their notifications are
                // raised with the id's own.
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.DomainKey));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.Allergen));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.AllergenId));
            }
        }
        [JsonIgnore]
        public ListAllergen Allergen => base.GetListObject<ListAllergen>(this.AllergenId, true);


        public override string ToString()
        {
            // Text comes from the resolved allergen list object rather than from the numeric id.
            return this.Allergen.DescriptionOrNoDescription;
        }

    }
}
