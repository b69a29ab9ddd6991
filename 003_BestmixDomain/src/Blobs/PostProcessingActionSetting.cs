/*
 * Records whether one post-processing action is selected, keyed by the action's name. The name is
 * stored as text and resolved to a PostProcessingAction enum value on each read. The display order
 * comes from that enum value when it provides one. Changing the name therefore notifies the key,
 * the resolved action and the display sequence.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class PostProcessingActionSetting : BlobValue, IHasDisplaySequence
    {
        private string _actionName;
        private bool _isSelected;

        public override string DomainKey
        {
            // The key is the action name alone, so two settings for the same action have the same
            // key.
            get { return CreateDomainKey(this.ActionName); }
        }

        [JsonProperty(PropertyName = "AN")]
        [DomainKeyField(1)]
        [DatabaseField]
        [RequiredField]
        public string ActionName
        {
            get { return _actionName; }
            set
            {
                // Case is ignored, so renaming by letter case only keeps the old spelling and
                // raises no notification.
                if (string.Equals(_actionName, value, System.StringComparison.OrdinalIgnoreCase)) return;
                _actionName = value;
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.ActionNameProperty));
                this.NotifyOfPropertyChange(nameof(this.DisplaySequence));
                this.NotifyOfPropertyChange(nameof(this.ActionName));
            }
        }

        [JsonIgnore]
        public NorrorelEnum ActionNameProperty
        {
            // Looked up by name on every read, not stored.
            get { return NorrorelEnum.GetByName(typeof(PostProcessingAction), this.ActionName); }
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

        [JsonIgnore]
        public double? DisplaySequence
        {
            get
            {
                // Gives null when the resolved action is null or does not implement
                // IHasDisplaySequence.
                IHasDisplaySequence _displaySequnce = this.ActionNameProperty as IHasDisplaySequence;
                if (_displaySequnce != null)
                {
                    return _displaySequnce.DisplaySequence;
                }
                return null;
            }
            set
            {
                // The value is derived from the action, so this setter stores nothing. It only
                // raises a notification when the assigned value differs from the derived one.
                if (this.DisplaySequence.Equals(value)) return;
                this.NotifyOfPropertyChange(nameof(this.DisplaySequence));
            }
        }
    }
}
