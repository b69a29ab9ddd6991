/*
 * Describes one action of a task definition: a type name, an item name, an external link, an
 * optional configuration reference and a sequence number that forms the domain key. Each setter
 * raises notifications only on a real change. The FieldErrors collection decides whether the
 * action counts as valid.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class TaskDefinitionAction : BlobValue, IHasFieldErrors
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Sequence);

        public TaskDefinitionAction()
        {
            // _sequence already defaults to 0, so this assignment hits the equality guard and
            // raises no notification.
            Sequence = 0;
        }

        private string _typeName;
        [DatabaseField]
        [AlwaysAvailableField]
        [JsonProperty("TypeName")]
        [FieldToken("Field_Type")]
        public string TypeName
        {
            get => _typeName;
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a change and is
                // notified.
                if (string.Equals(_typeName, value, System.StringComparison.Ordinal)) return;
                _typeName = value;
                NotifyOfPropertyChange(() => TypeName);
            }
        }

        private string _itemName;
        [DatabaseField]
        [FieldToken("Field_Item")]
        [AlwaysAvailableField]
        [JsonProperty("ItemName")]
        public string ItemName
        {
            get => _itemName;
            set
            {
                if (string.Equals(_itemName, value, System.StringComparison.Ordinal)) return;
                _itemName = value;
                NotifyOfPropertyChange(() => ItemName);
            }
        }

        private string _externalLink;
        [DatabaseField]
        [FieldToken("Field_External_Link")]
        [AlwaysAvailableField]
        [JsonProperty("ExternalLink")]
        public string ExternalLink
        {
            get => _externalLink;
            set
            {
                if (string.Equals(_externalLink, value, System.StringComparison.Ordinal)) return;
                _externalLink = value;
                NotifyOfPropertyChange(() => ExternalLink);
            }
        }

        private int? _configurationId;
        [DatabaseField]
        [FieldToken("UiLabel_Configuration")]
        [JsonProperty("ConfigurationId")]
        public int? ConfigurationId
        {
            get => _configurationId;
            set
            {
                // Equals treats two nulls as equal, so clearing an id that is already empty does
                // nothing.
                if (Equals(_configurationId, value)) return;
                _configurationId = value;
                // Configuration is resolved from ConfigurationId, so it is notified along with it.
                NotifyOfPropertyChange(() => Configuration);
                NotifyOfPropertyChange(() => ConfigurationId);
            }
        }

        [FieldToken("UiLabel_Configuration")]
        [JsonIgnore]
        public ListConfiguration Configuration => GetListObject<ListConfiguration>(ConfigurationId);

        private int _sequence;
        [DatabaseField]
        [JsonProperty("Sequence")]
        [DomainKeyField(1)]
        public int Sequence
        {
            get => _sequence;
            set
            {
                if (_sequence == value) return;
                _sequence = value;
                // Sequence is the only domain key field, so the key changes with it and is
                // notified first.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        [JsonIgnore]
        public virtual bool IsValid => (FieldErrors?.Count ?? 0) == 0;

        /// <summary>
        /// Excluded from JSON, so errors exist only in memory, and a deserialized action starts
        /// with an empty collection.
        /// </summary>
        private NorrorelFieldErrors _fieldErrors = new NorrorelFieldErrors();
        [JsonIgnore]
        public NorrorelFieldErrors FieldErrors
        {
            get => _fieldErrors;
            set
            {
                // Replacing the collection re-raises IsValid; errors added to the same instance do
                // not pass through this setter.
                if (Equals(_fieldErrors, value)) return;
                _fieldErrors = value;
                NotifyOfPropertyChange(() => IsValid);
                NotifyOfPropertyChange(() => FieldErrors);
            }
        }
    }
}
