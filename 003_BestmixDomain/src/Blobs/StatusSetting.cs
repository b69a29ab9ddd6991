/*
 * Records whether one status setting action is enabled, storing the action by its name and keyed
 * by that name.
 */
using System;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

using Bestmix.Domain.NorrorelEnums;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class StatusSetting : BlobValue
    {
        private string actionName;

        public StatusSetting()
        {
        }

        /// <summary>
        /// Only the action's Name is kept; the action itself is looked up again through Action.
        /// </summary>
        public StatusSetting(StatusSettingAction action, bool isEnabled)
        {
            this.ActionName = action.Name;
            this.IsEnabled = isEnabled;
        }

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.ActionName);

        [JsonProperty(PropertyName = "A")]
        [DatabaseField]
        [DomainKeyField(1)]
        public string ActionName
        {
            get => this.actionName;
            set
            {
                if (string.Equals(this.actionName, value))
                {
                    return;
                }
                this.actionName = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                // Action is resolved from ActionName, so it is re-announced along with the key.
                this.NotifyOfPropertyChange(nameof(Action));
                this.NotifyOfPropertyChange(nameof(ActionName));
            }
        }

        [JsonIgnore]
        public StatusSettingAction Action => StatusSettingAction.GetByName(this.ActionName);

        private bool isEnabled;

        [JsonProperty(PropertyName = "E")]
        [DatabaseField]
        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                if (this.isEnabled == value)
                {
                    return;
                }
                this.isEnabled = value;
                // IsEnabled is not part of the key, so only its own notification is raised.
                this.NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }
    }
}
