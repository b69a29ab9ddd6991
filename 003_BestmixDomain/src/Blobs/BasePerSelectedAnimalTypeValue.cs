/*
 * Abstract base for blob values tied to one animal type and an ordering position. AnimalTypeId is
 * the first domain key field, stored as AId, and Sequence is stored as Seq. AnimalType is looked
 * up from the id on each read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public abstract class BasePerSelectedAnimalTypeValue : BlobValue, IHasAnimalType, IHasSequence
    {
        #region AnimalType
        private int _animalTypeId;

        [JsonProperty("AId")]
        [DomainKeyField(1), ProtectedField, DatabaseField, RequiredField]
        public int AnimalTypeId
        {
            get { return _animalTypeId; }
            set
            {
                if (_animalTypeId == value)
                    return;

                _animalTypeId = value;
                // AnimalType is derived from the id, so its listeners are notified along with
                // AnimalTypeId.
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);

        #endregion
        #region Sequence
        private int _Sequence;

        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get { return _Sequence; }
            set
            {
                // An equal value returns early, so no change notification is raised.
                if (_Sequence == value)
                    return;
                _Sequence = value;
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }
        #endregion
    }
}
