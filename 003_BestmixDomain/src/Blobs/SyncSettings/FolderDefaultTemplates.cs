/*
 * Stores, per folder, an optional default template given as a template type name plus a template
 * id. FolderDefaultTemplates owns one FolderDefaultTemplateValueCollection, whose values are keyed
 * by FolderId. Template is resolved on each read from TemplateType and TemplateId, and HasValue
 * only checks that a template id is set. Setters skip unchanged values and also report the
 * computed properties that read the changed field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.SyncSettings
{
    public class FolderDefaultTemplates : BlobObject
    {
        private FolderDefaultTemplateValueCollection _defaultTemplateValueCollection;

        public FolderDefaultTemplates()
        {
            // Assigned through the property, so a new instance starts with an empty collection
            // rather than null.
            DefaultTemplateValueCollection = new FolderDefaultTemplateValueCollection();
        }

        [DatabaseField]
        [JsonProperty("DTVC")]
        public FolderDefaultTemplateValueCollection DefaultTemplateValueCollection
        {
            get { return _defaultTemplateValueCollection; }
            set
            {
                // Assigning the same collection, or one that Equals reports as equal, changes
                // nothing and raises no notification.
                if (Equals(_defaultTemplateValueCollection, value)) return;
                _defaultTemplateValueCollection = value;
                NotifyOfPropertyChange(nameof(DefaultTemplateValueCollection));
            }
        }
    }

    public class FolderDefaultTemplateValue : BlobValue, IHasFolder, IHasFolderId
    {
        private int _folderId;
        [DatabaseField]
        [DomainKeyField(1)]
        [ProtectedField]
        [JsonProperty("FID")]
        public int FolderId
        {
            get { return _folderId; }
            set
            {
                if (_folderId == value) return;
                _folderId = value;
                // DomainKey and Folder both read FolderId, so they are reported along with it.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }
        [JsonIgnore]

        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        private int? _templateId;
        [DatabaseField]
        [ProtectedField]
        [JsonProperty("TID")]
        public int? TemplateId
        {
            get { return _templateId; }
            set
            {
                // Nullable.Equals treats null and null as equal, while null against 5 counts as a
                // change.
                if (Nullable.Equals(_templateId, value)) return;
                _templateId = value;

                // Template and HasValue both read TemplateId, so each change reports them as well.
                NotifyOfPropertyChange(nameof(Template));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }
        private string _templateTypeName;
        [DatabaseField]
        [ProtectedField]
        [EnumNameField(nameof(TemplateType))]
        [JsonProperty("TTN")]
        public string TemplateTypeName
        {
            get { return _templateTypeName; }
            set
            {
                // The comparison ignores case: setting "Recipe" over "recipe" keeps the old casing
                // and raises nothing.
                if (string.Equals(_templateTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _templateTypeName = value;

                NotifyOfPropertyChange(nameof(TemplateType));
                NotifyOfPropertyChange(nameof(Template));
                NotifyOfPropertyChange(nameof(TemplateTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType TemplateType => NorrorelDomainType.GetByName(TemplateTypeName);

        [JsonIgnore]
        public IListObject Template => GetListObject(TemplateType, TemplateId);


        /// <summary>
        /// True only when a template id is set; the type name is not checked.
        /// </summary>
        [JsonIgnore]
        public bool HasValue => TemplateId.HasValue;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(FolderId);
    }

    public class FolderDefaultTemplateValueCollection : BlobValueCollection<FolderDefaultTemplateValue>
    {
        public FolderDefaultTemplateValueCollection()
        {
        }

        public FolderDefaultTemplateValueCollection(IEnumerable<FolderDefaultTemplateValue> defaultTemplateValues)
        {
            AddRange(defaultTemplateValues);
        }

        /// <summary>
        /// Returns a new collection; example: folder 1 with TemplateId 4 and folder 2 with none
        /// gives a collection holding only folder 1, and this collection is left as it is.
        /// </summary>
        public override BlobValueCollection<FolderDefaultTemplateValue> WithoutEmpty()
        {
            return new FolderDefaultTemplateValueCollection(this.Where(v => v.HasValue));
        }
    }
}
