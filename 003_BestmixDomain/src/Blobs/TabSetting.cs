/*
 * Holds one tab's stored display settings: its name, whether it is visible and whether it is the
 * default tab. The name forms the domain key. Each setter raises change notifications only when
 * the new value actually differs.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class TabSetting : BlobValue
    {
        public override string DomainKey => CreateDomainKey(TabName);

        private string _tabName;
        [DomainKeyField(1)]
        [DatabaseField]
        [RequiredField]
        [JsonProperty("TN")]
        public string TabName
        {
            get => _tabName;
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a new name and
                // re-keys the setting.
                if (String.Equals(_tabName, value, StringComparison.Ordinal)) return;
                _tabName = value;
                // DomainKey is built from TabName, so listeners on the key are told before
                // listeners on the name.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => TabName);
            }
        }

        private bool _isVisible;
        [DatabaseField]
        [JsonProperty("IV")]
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        private bool _isDefault;
        [DatabaseField]
        [JsonProperty("IDF")]
        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                if (_isDefault == value) return;
                _isDefault = value;
                NotifyOfPropertyChange(() => IsDefault);
            }
        }
    }
}
