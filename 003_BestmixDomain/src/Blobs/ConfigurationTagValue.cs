/*
 * A serializable blob value that links an entry to a tag by its id, which also forms the value's
 * domain key. The Tag property returns the object assigned through NewTag when there is one, and
 * only otherwise looks up the list tag by TagId.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    [Serializable]
    public class ConfigurationTagValue : BlobValue
    {
        private int tagId;
        [DomainKeyField(1)]
        [JsonProperty("TagId")]
        [FieldToken("Field_LinkedTag")]
        [RequiredField()]
        public int TagId
        {
            get => tagId;
            set
            {
                if (tagId == value) return;
                tagId = value;
                // DomainKey is built from TagId, so every id change alters the key and is
                // announced before the id itself.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Tag");
                NotifyOfPropertyChange("TagId");
            }
        }

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(TagId);

        /// <summary>
        /// NewTag wins even when TagId points elsewhere; clearing NewTag to null makes Tag fall
        /// back to the lookup by id.
        /// </summary>
        [JsonIgnore]
        public ListTag Tag => NewTag ?? GetListObject<ListTag>(TagId);

        private ListTag newTag;
        public ListTag NewTag
        {
            get => newTag;
            set
            {
                if (Equals(newTag, value)) return;
                newTag = value;
                // Tag is announced because it now resolves from this object or from the id lookup,
                // depending on whether the new value is null.
                NotifyOfPropertyChange("Tag");
                NotifyOfPropertyChange("NewTag");
            }
        }
    }
}
