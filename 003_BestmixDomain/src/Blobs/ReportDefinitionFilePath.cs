/*
 * Holds one stored file path for a report definition, keyed by the report definition's id,
 * together with the name of a file layout type. One backing field holds the id, which is read as
 * ReportDefinitionId, as the Id alias and through the looked-up ReportDefinition list object. Each
 * id setter therefore announces every name that reads the field. The layout type is stored and
 * serialized only as a name string, and FileLayoutType converts between that name and the
 * enum-like object on every read and write.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class ReportDefinitionFilePath : BlobValue, IHasId
    {
        [UsedImplicitly]
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ReportDefinitionId);

        private int _reportDefinitionId;
        [DomainKeyField(1)]
        [ProtectedField]
        [RequiredField]
        [JsonProperty("Id")]
        [DatabaseField]
        public int ReportDefinitionId
        {
            get { return _reportDefinitionId; }
            set
            {
                // Returning early on an unchanged value keeps change notices from firing when
                // nothing changed.
                if (_reportDefinitionId == value) return;
                _reportDefinitionId = value;
                // DomainKey, ReportDefinition and Id all derive from this field, so their notices
                // go out with the field's own and bound views refresh together.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ReportDefinition");
                NotifyOfPropertyChange("Id");
                NotifyOfPropertyChange("ReportDefinitionId");
            }
        }

        [JsonIgnore]
        public ListReportDefinition ReportDefinition
        {
            get
            {
                // Resolved on every read from the current ReportDefinitionId rather than stored,
                // so it follows id changes without extra bookkeeping.
                return GetListObject<ListReportDefinition>(ReportDefinitionId, true);
            }
        }

        private string _filePath;
        [JsonProperty("P")]
        [DatabaseField]
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (string.Equals(_filePath, value)) return;
                _filePath = value;
                NotifyOfPropertyChange("FilePath");
            }
        }

        [JsonIgnore] // Same as ReportDefinitionId
        public int Id
        {
            get { return ReportDefinitionId; }
            set
            {
                if (Id == value) return;
                // Writing through ReportDefinitionId keeps a single backing field, so Id and
                // ReportDefinitionId can never differ, and the id setter's notices fire as well.
                ReportDefinitionId = value;
                NotifyOfPropertyChange("Id");
            }
        }

        private string _fileLayoutTypeName;
        [JsonProperty("T")]
        [DatabaseField]
        [EnumNameField("BestmixFileLayoutType")]
        public string FileLayoutTypeName
        {
            get { return _fileLayoutTypeName; }
            set
            {
                if (string.Equals(_fileLayoutTypeName, value)) return;
                _fileLayoutTypeName = value;
                NotifyOfPropertyChange("FileLayoutType");
                NotifyOfPropertyChange("FileLayoutTypeName");
            }
        }

        [JsonIgnore]
        public BestmixFileLayoutType FileLayoutType
        {
            // The name is converted on every read; what comes back for a null or unknown name is
            // decided by BestmixFileLayoutType.GetByName.
            get => BestmixFileLayoutType.GetByName(FileLayoutTypeName);
            set
            {
                if (Equals(FileLayoutType, value)) return;
                // Assigning null stores a null name through the null-conditional, and the name
                // setter then raises both the FileLayoutType and FileLayoutTypeName notices.
                FileLayoutTypeName = value?.Name;
                NotifyOfPropertyChange("FileLayoutType");
            }
        }
    }
}
