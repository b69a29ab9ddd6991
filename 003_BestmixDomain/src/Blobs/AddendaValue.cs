/*
 * Addenda entry stored as a blob value, keyed by a numeric text id and carrying a display option.
 * The option is persisted and serialized only as its name string; the typed DisplayOption property
 * converts to and from that name on every read and write. Each setter returns early when the value
 * is unchanged, and otherwise raises change notifications for the property and for every computed
 * property that depends on it.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
    public class AddendaValue : BlobValue
    {
        /// <summary>
        /// New entries start with the Footnote display option, so DisplayOptionName is never empty
        /// after construction.
        /// </summary>
        public AddendaValue()
        {
            this.DisplayOption = AddendaDisplayOption.Footnote; 
        }

        /// <summary>
        /// Same default display option as the parameterless constructor, with the key id set first.
        /// </summary>
        public AddendaValue(int textId)
        {
            this.TextId = textId;
            DisplayOption = AddendaDisplayOption.Footnote;
        }

        /// <summary>
        /// Backing field for the single key part; DomainKey and Library are both computed from it.
        /// </summary>
        private int _textId;
        [DomainKeyField(1)]
        [JsonProperty("ID")]
        [DatabaseField]
        public int TextId
        {
            get => _textId;
            set
            {
                if (_textId == value) return;
                _textId = value;

                // Library and DomainKey have no backing fields of their own, so listeners learn of
                // their new values only through these notifications.
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.Library));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.DomainKey));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.TextId));
            }
        }

        [JsonIgnore]
        public ListLibrary Library => base.GetListObject<ListLibrary>(this.TextId, true);

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.TextId);

        /// <summary>
        /// Holds the option's name, not the option object; this string is what the database and the
        /// JSON "DO" field carry.
        /// </summary>
        private string _displayOption;
        [DatabaseField]
        [JsonProperty("DO")]
        public string DisplayOptionName
        {
            get => _displayOption;
            set
            {
                // Ordinal comparison is case-sensitive, so "Footnote" and "footnote" count as
                // different names and the second one triggers notifications.
                if (string.Equals(_displayOption, value, StringComparison.Ordinal)) return;
                _displayOption = value;

                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.DisplayOption));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.DisplayOptionName));
            }
        }

        [JsonIgnore]
        public AddendaDisplayOption DisplayOption
        {
            // Resolved from the stored name on each read, so changing DisplayOptionName directly
            // also changes what this returns.
            get => NorrorelEnum.GetByName<AddendaDisplayOption>(this.DisplayOptionName);

            set
            {
                // Compares against the value resolved from the current name, so assigning the
                // option already stored does nothing.
                if(Equals(this.DisplayOption,value))
                    return;
                // A null option stores a null name through the ?. operator instead of throwing.
                this.DisplayOptionName = value?.Name;
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.DisplayOption));
            }
        }

    }
}
