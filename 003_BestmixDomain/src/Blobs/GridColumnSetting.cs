/*
 * Stores the display settings for one grid column, keyed by its name. It has a general visibility
 * flag and two optional flags for the basis and concentrate views. Setters skip unchanged values,
 * and changing the name also notifies DomainKey because the key is built from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class GridColumnSetting : BlobValue
    {
        private string columnName;
        private bool isVisible;
        private bool? isVisibleBasis;
        private bool? isVisibleConcentrate;

        /// <summary>
        /// Built from ColumnName, which is required and is the only key field.
        /// </summary>
        public override string DomainKey => CreateDomainKey(ColumnName);

        [DomainKeyField(1)]
        [DatabaseField]
        [RequiredField]
        [JsonProperty("CN")]
        public string ColumnName
        {
            get { return columnName; }
            set
            {
                // Names equal under an ordinal comparison count as unchanged, so the key
                // and its notification stay the same.
                if (string.Equals(columnName, value, StringComparison.Ordinal))
                {
                    return;
                }

                columnName = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ColumnName);
            }
        }

        /// <summary>
        /// Not nullable, so a new setting stays hidden until IsVisible is set to true.
        /// </summary>
        [DatabaseField]
        [JsonProperty("IV")]
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// Null means no value is stored, and the collection's lookup then reports false.
        /// </summary>
        [DatabaseField]
        [JsonProperty("IVB")]
        public bool? IsVisibleBasis
        {
            get { return isVisibleBasis; }
            set
            {
                // Nullable comparison treats null == null as true, so only a real change such as
                // null to true raises a notification.
                if (isVisibleBasis == value)
                {
                    return;
                }

                isVisibleBasis = value;
                NotifyOfPropertyChange(() => IsVisibleBasis);
            }
        }

        [DatabaseField]
        [JsonProperty("IVC")]
        public bool? IsVisibleConcentrate
        {
            get { return isVisibleConcentrate; }
            set
            {
                if (isVisibleConcentrate == value)
                {
                    return;
                }

                isVisibleConcentrate = value;
                NotifyOfPropertyChange(() => IsVisibleConcentrate);
            }
        }
    }
}
