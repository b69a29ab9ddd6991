// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.Blobs
{
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;

    using Newtonsoft.Json;

    /// <summary>
    /// Blob value holding a link and its multi-language description, keyed by the link itself.
    /// </summary>
    public class LinkValue : BlobValue
    {
        #region

        private string link;

        private MultiLanguageText description;

        #endregion
        
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key is built from Link alone, so two entries with the same link share a
                // domain key.
                return CreateDomainKey(this.Link);
            }
        }

        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty("Link")]
        public string Link
        {
            get => this.link;
            set
            {
                if (string.Equals(this.link, value))
                {
                    return;
                }

                this.link = value;
                // DomainKey is computed from Link, so it is notified along with the link.
                this.NotifyOfPropertyChange(() => this.DomainKey);
                this.NotifyOfPropertyChange(() => this.Link);
            }
        }

        [DatabaseField]
        [JsonProperty("D")]
        public MultiLanguageText Description
        {
            get => this.description;
            set
            {
                // The == check skips the assignment and the notification when the incoming
                // description equals the current one.
                if (this.description == value)
                {
                    return;
                }

                this.description = value;
                this.NotifyOfPropertyChange(() => this.Description);
            }
        }
    }
}
