/*
 * Stores a parameter value for one model animal group property. It is keyed by the property name
 * together with the parameter id, so the same parameter may appear once under each property. The
 * name resolves to a BestmixModelAnimalGroup and the id to a ListParameter on every read. EntityId
 * mirrors ParameterId, and Sequence gives the entry its position through IHasSequence.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ModelAnimalGroupParameterValue : BlobValue, IHasSequence
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ModelAnimalGroupPropertyName, ParameterId);

        public ModelAnimalGroupParameterValue()
        {
        }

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
                // The comparison is ordinal, so a case-only change of the name counts as a change
                // and alters the key.
                if (StringComparer.Ordinal.Equals(_modelAnimalGroupPropertyName , value)) return;
                _modelAnimalGroupPropertyName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ModelAnimalGroupProperty));
                NotifyOfPropertyChange();
            }
        }

        private int _parameterId;
        [JsonProperty("PId")]
        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [DomainKeyField(2)]
        public int ParameterId
        {
            get { return _parameterId; }
            set
            {
                if (_parameterId == value) return;
                _parameterId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Parameter));
                // EntityId returns ParameterId, so it must be notified along with the key and the
                // parameter.
                NotifyOfPropertyChange(nameof(EntityId));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);

        [JsonIgnore]
        public BestmixModelAnimalGroup ModelAnimalGroupProperty =>
            BestmixModelAnimalGroup.GetByName(ModelAnimalGroupPropertyName);

        private ParameterValue _parameterValue;
        [JsonProperty("V")]
        [DatabaseField]
        public ParameterValue ParameterValue
        {
            get { return _parameterValue; }
            set
            {
                // The static object.Equals handles null on either side and otherwise defers to
                // ParameterValue's own Equals.
                if (Equals(_parameterValue, value)) return;
                _parameterValue = value;
                NotifyOfPropertyChange();
            }
        }

        private int _sequence;
        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get { return _sequence; }
            set
            {
                if (_sequence == value) return;
                _sequence = value;
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        /// Has the same value as ParameterId, with no field of its own; it is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public int EntityId => ParameterId;

        public override string ToString()
        {
            // Shows the parameter's display text; Parameter is looked up from ParameterId on each
            // call.
            return Parameter.DisplayValue;
        }
    }
}
