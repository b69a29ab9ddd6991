/*
 * Records whether one mandatory multiblend product field is selected, keyed by that field's name.
 * Only the name is stored. RequiredValue converts it to and from the
 * BestmixProductMandatoryFieldsMultiblend enum, so the name setter's notifications keep both views
 * in step.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class PostProcessingMultiblendProductSettings : BlobValue
    {
        private string _requiredValueName;
        private bool _isSelected;

        public override string DomainKey
        {
            // The key is the field name alone, so the enum view has no part in it.
            get { return CreateDomainKey(this.RequiredValueName); }
        }

        [JsonProperty(PropertyName = "RV")]
        [DomainKeyField(1)]
        [DatabaseField]
        [RequiredField]
        public string RequiredValueName
        {
            get { return _requiredValueName; }
            set
            {
                // Case-insensitive: a change in letter case alone is ignored and the stored
                // spelling is kept.
                if (string.Equals(_requiredValueName, value, System.StringComparison.OrdinalIgnoreCase)) return;
                _requiredValueName = value;
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.RequiredValue));
                this.NotifyOfPropertyChange(nameof(this.RequiredValueName));
            }
        }

        [JsonIgnore]
        public BestmixProductMandatoryFieldsMultiblend RequiredValue
        {
            // Resolved by name on every read through GetByName, then cast to the enum type.
            get { return (BestmixProductMandatoryFieldsMultiblend)NorrorelEnum.GetByName(typeof(BestmixProductMandatoryFieldsMultiblend), this.RequiredValueName); }
            set
            {
                if (object.Equals(this.RequiredValue, value)) return;
                // A null value sets the name to null through the null-conditional. The name setter
                // then notifies the key and this property.
                this.RequiredValueName = value?.Name;
                this.NotifyOfPropertyChange(nameof(this.RequiredValue));
            }
        }

        [DatabaseField]
        [JsonProperty(PropertyName = "IS")]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                this.NotifyOfPropertyChange(nameof(this.IsSelected));
            }
        }
    }
}
