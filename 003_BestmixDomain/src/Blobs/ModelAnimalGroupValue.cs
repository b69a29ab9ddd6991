/*
 * Marks one model animal group property as selected or not, keyed by the property's name alone.
 * The name is stored as a string and resolved to a BestmixModelAnimalGroup on every read, so
 * changing the name notifies both the key and that resolved property.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ModelAnimalGroupValue : BlobValue
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ModelAnimalGroupPropertyName);

        private string _modelAnimalGroupPropertyName;
        [JsonProperty("PropName")]
        [DatabaseField]
        [RequiredField]
        [DomainKeyField(1)]
        [EnumNameField("ModelAnimalGroupProperty")]
        public string ModelAnimalGroupPropertyName
        {
            get { return _modelAnimalGroupPropertyName; }
            set
            {
                // The comparison is ordinal, so a case-only change is treated as a new name and a
                // new key.
                if (StringComparer.Ordinal.Equals(_modelAnimalGroupPropertyName , value)) return;
                _modelAnimalGroupPropertyName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ModelAnimalGroupProperty));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public BestmixModelAnimalGroup ModelAnimalGroupProperty =>
            BestmixModelAnimalGroup.GetByName(ModelAnimalGroupPropertyName);

        private bool _selected;
        [JsonProperty("S")]
        [DatabaseField]
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value) return;
                _selected = value;
                NotifyOfPropertyChange();
            }
        }

        public override string ToString()
        {
            // The display text comes from the group resolved by name, so it relies on GetByName
            // finding a match for the stored name.
            return ModelAnimalGroupProperty.DisplayValue;
        }
    }
}
