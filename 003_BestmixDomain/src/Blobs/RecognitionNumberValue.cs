/*
 * Stores one recognition number for a site, keyed by SiteId alone. The hierarchy, id, image and
 * permission members all read through Site, the list object looked up from SiteId, so the value
 * takes the site's place in a hierarchical display. Their setters accept only the current value
 * and throw NotSupportedException for anything else. Because all of them depend on SiteId, its
 * setter notifies each of them.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using System;

namespace Bestmix.Domain.Blobs
{
    public class RecognitionNumberValue : BlobValue, IDisplayHierarchical
    {
        public RecognitionNumberValue()
        {
        }

        /// <summary>
        /// Goes through the SiteId property, so the key and the site-derived members are notified.
        /// </summary>
        public RecognitionNumberValue(int siteId)
        {
            SiteId = siteId;
        }

        #region Keys

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(SiteId);

        #endregion //Keys

        #region Properties

        /// <summary>
        /// Serialized under the JSON name "Id" rather than "SiteId".
        /// </summary>
        [DatabaseField]
        [JsonProperty("Id")]
        [RequiredField]
        [DomainKeyField(1)]
        public int SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value)
                    return;

                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                //notify the parent values
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(HierarchicalId));
                NotifyOfPropertyChange(nameof(ParentId));
                NotifyOfPropertyChange(nameof(SiblingPosition));
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(IsRecognitionNumberReadOnly));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        /// <summary>
        /// Serialized under the JSON name "RN".
        /// </summary>
        [DatabaseField]
        [JsonProperty("RN")]
        public string RecognitionNumber
        {
            get => recognitionNumber;
            set
            {
                if (string.Equals(recognitionNumber, value))
                    return;
                recognitionNumber = value;
                NotifyOfPropertyChange(nameof(RecognitionNumber));
            }
        }
        /// <summary>
        /// A negative site id makes the number read-only. For example, -1 gives true, and 0 or 12
        /// give false.
        /// </summary>
        [JsonIgnore]
        public bool IsRecognitionNumberReadOnly => SiteId < 0;


        #endregion //Properties

        #region Implementation of IHierarchical

        [JsonIgnore]
        public int HierarchicalId => Site.HierarchicalId;

        [JsonIgnore]
        public int? ParentId
        {
            // Null when no site resolves, rather than throwing.
            get => Site?.ParentId;
            set
            {
                // Writing back the current value is a no-op, so code that reassigns an unchanged
                // value does not throw. Any other value throws.
                if (ParentId == value)
                    return;

                throw new NotSupportedException("ParentId is derived from Site.");
            }
        }

        [JsonIgnore]
        public int SiblingPosition
        {
            // Falls back to 0 when no site resolves.
            get => Site?.SiblingPosition ?? 0;
            set
            {
                if (SiblingPosition == value)
                    return;

                throw new NotSupportedException("SiblingPosition is derived from Site.");
            }
        }

        #endregion //Implementation of IHierarchical

        #region Implementation of IHasId

        [JsonIgnore]
        public int Id
        {
            // This is the resolved site's Id, not the stored SiteId, and it falls back to 0 when
            // no site is found.
            get => Site?.Id ?? 0;
            set
            {
                if (Id == value)
                    return;

                throw new NotSupportedException("Id is derived from Site.");
            }
        }

        #endregion //Implementation of IHasId

        #region Fields

        private int siteId;
        private string recognitionNumber;

        #endregion //Fields

        #region Implementation of IHasImage

        /// <summary>
        /// Reads straight from Site, so it needs a resolvable site.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => Site.Image;

        #endregion //Implementation of IHasImage

        /// <summary>
        /// Permission is taken from the site, so the number's visibility follows access to that
        /// site.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => Site.HasReadPermission;
    }
}
