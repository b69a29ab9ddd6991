/*
 * Holds one threshold value for a material, identified by a material id, the material's domain
 * type name and a concentrate flag. The value is stored as a blob entry. Those three fields form
 * the domain key. Each setter returns early on an unchanged value, then raises change notices for
 * the key and for the computed properties built from that field. MaterialType, MaterialTypedId and
 * Material are worked out from Id and MaterialTypeName on every read, not cached. A null Threshold
 * means no value is set; HasValue reports this, and the collection's WithoutEmpty uses it to drop
 * entries.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class MaterialThreshold : BlobValue
    {
        /// <summary>
        /// The key parts follow the DomainKeyField positions 1 to 3.
        /// MaterialThresholdCollection.Find rebuilds this same key from a typed id and flag, so
        /// changing the parts here changes what Find matches.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

        public MaterialThreshold()
        {
        }

        public MaterialThreshold(int id, string materialTypeName, bool isConcentrate)
        {
            Id = id;

            MaterialTypeName = materialTypeName;

            IsConcentrate = isConcentrate;
        }

        /// <summary>
        /// Unpacks the typed id into its numeric Id and its DomainTypeName, so an instance built
        /// this way has the same key as one built from those parts directly.
        /// </summary>
        public MaterialThreshold(Norrorel.Framework.Core.NorrorelTypedId materialTypedId, bool isConcentrate)
            : this(materialTypedId.Id, materialTypedId.DomainTypeName, isConcentrate)
        {
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => MaterialType;

        private int _id;
        [JsonProperty("Id")]
        [ProtectedField]
        [DatabaseField]
        [DomainKeyField(1)]
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value) return;
                _id = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange();
            }
        }

        private string _materialTypeName;
        [JsonProperty("MTN")]
        [ProtectedField]
        [DatabaseField]
        [RequiredField]
        [DomainKeyField(2)]
        [FieldToken("Field_MaterialType")]
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                // The comparison is ordinal, so names that differ only in case count as a change
                // and give a different key.
                if (StringComparer.Ordinal.Equals(_materialTypeName, value)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(DomainType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange();
            }
        }

        private bool _isConcentrate;
        [JsonProperty("IC")]
        [ProtectedField]
        [DatabaseField]
        [RequiredField]
        [DomainKeyField(3)]
        [FieldToken("Field_Concentrate")]
        public bool IsConcentrate
        {
            get { return _isConcentrate; }
            set
            {
                if (_isConcentrate == value) return;
                _isConcentrate = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public Norrorel.Framework.Core.NorrorelTypedId MaterialTypedId =>
            Norrorel.Framework.Core.NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Looks up the list object for the resolved type and the id; the as cast yields null when
        /// that object is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        private double? _threshold;
        [JsonProperty("T")]
        [DatabaseField]
        public double? Threshold
        {
            get { return _threshold; }
            set
            {
                // Nullable Equals treats two nulls as equal, so clearing a threshold that is
                // already empty raises no notice.
                if (_threshold.Equals(value)) return;
                _threshold = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool HasValue => Threshold.HasValue;
    }
}
