/*
 * Holds a report definition as a domain object: its layout XML, a preview entity, a report
 * language, a data source and a set of excluded data source categories. DomainSubTypeName is the
 * stored key, and ReportType, DomainType, DomainSubType and their name properties are all derived
 * from it on each read, so its setter raises change notifications for every one of them. Each
 * setter returns early on an unchanged value and otherwise notifies itself and the properties that
 * read from it. Three Action properties let a view attach callbacks that refresh the previews and
 * the designer; these, like the derived properties, are excluded from JSON.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Reporting;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class FlashReportDefinition : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixFlashReportDefinitionType>, IHasDomainSubType, INorrorelReport, IReportDefinitionLayout {
        /// <summary>
        /// Starts as an empty set, so a new instance has a non-null collection until a caller
        /// assigns something else.
        /// </summary>
        private DataBindableHashSet<string> _excludedDataSourceCategories = new DataBindableHashSet<string>();
        private ReportDefinitionLayout _layout;
        private int? _previewEntityId;
        private int _preferredReportLanguageId;
        private NorrorelReportDataSource _reportDataSource;
        private Action _updatePreview;
        private Action _updateInternalPreview;
        private Action _updateDesigner;
        private string _domainSubTypeName;

        public FlashReportDefinition(){
            // Creating a layout up front gives the ReportLayoutXml setter an object to write into;
            // with a null layout that setter would drop the value.
            Layout = new ReportDefinitionLayout();
        }
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(this.FolderId);

        [Browsable(false)]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId {
            get { return base.FolderId; }
            set {
                if(this.FolderId == value){
                    return;
                }
                base.FolderId = value;
                // Bindings on SecurityKey would go stale without this, since the getter reads
                // FolderId.
                this.NotifyOfPropertyChange("SecurityKey");
            }
        }
        [DatabaseField]
        [RefMapId(86)]
        public ReportDefinitionLayout Layout {
            get { return _layout; }
            set {
                if(Equals(_layout, value)){
                    return;
                }
                _layout = value;
                // ReportLayoutXml reads through the layout, so swapping the layout object changes
                // its value as well.
                this.NotifyOfPropertyChange("ReportLayoutXml");
                this.NotifyOfPropertyChange("Layout");
            }
        }
        public string ReportLayoutXml {
            get { return Layout?.Xml; }
            set {
                if(string.Equals(ReportLayoutXml, value)){
                    return;
                }
                // When Layout is null the value is not stored and the getter keeps returning null,
                // yet the notification below is still raised.
                if(Layout != null){
                    Layout.Xml = value;
                }
                this.NotifyOfPropertyChange("ReportLayoutXml");
            }
        }
        [JsonIgnore]
        [NonDatabaseField]
        [FieldToken("Field_MainType")]
        [EnumNameField("ReportType")]
        public string ReportTypeName => this.ReportType?.Name;
        [JsonIgnore]
        [FieldToken("Field_MainType")]
        public BestmixFlashReportDefinitionType ReportType => BestmixFlashReportDefinitionType.GetByName(this.DomainSubTypeName);

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_PreviewItem")]
        public int? PreviewEntityId {
            get { return _previewEntityId; }
            set {
                if(Equals(_previewEntityId, value)){
                    return;
                }
                _previewEntityId = value;
                this.NotifyOfPropertyChange("PreviewEntity");
                this.NotifyOfPropertyChange("PreviewEntityId");
            }
        }
        [JsonIgnore]
        public IListObject PreviewEntity => this.GetListObject(this.DomainType?.ListObjectType, PreviewEntityId);

        [JsonIgnore]
        [NonDatabaseField]
        [EnumNameField("DomainType")]
        public string DomainTypeName => this.ReportType is null ? null : this.DomainType.Name;

        [JsonIgnore]
        [FieldToken("Field_SubType")]
        public NorrorelDomainType DomainType => (NorrorelDomainType)ReportType;

        [JsonIgnore]
        [FieldToken("Field_ReportLanguage")]
        public int ReportLanguageId {
            get { return _preferredReportLanguageId; }
            set {
                if(Equals(_preferredReportLanguageId, value)){
                    return;
                }
                _preferredReportLanguageId = value;
                this.NotifyOfPropertyChange("ReportLanguage");
                this.NotifyOfPropertyChange("ReportLanguageId");
            }
        }
        [JsonIgnore]
        public ListDataLanguage ReportLanguage => this.GetListObject<ListDataLanguage>(this.ReportLanguageId, true);

        [JsonIgnore]
        public NorrorelReportDataSource DataSource {
            get { return _reportDataSource; }
            set {
                if(Equals(_reportDataSource, value)){
                    return;
                }
                _reportDataSource = value;
                this.NotifyOfPropertyChange("DataSource");
            }
        }
        [DatabaseField]
        public DataBindableHashSet<string> ExcludedDataSourceCategories {
            get { return _excludedDataSourceCategories; }
            set {
                // Only replacing the whole set runs this setter; adding or removing entries in the
                // existing set does not pass through here.
                if(Equals(_excludedDataSourceCategories, value)){
                    return;
                }
                _excludedDataSourceCategories = value;
                this.NotifyOfPropertyChange("ExcludedDataSourceCategories");
            }
        }
        /// <summary>
        /// Tell the main view to update the external preview.
        /// </summary>
        [JsonIgnore]
        public Action UpdateExternalPreview {
            get { return _updatePreview; }
            set {
                // Delegate equality compares target and method, so reassigning an equivalent
                // callback raises no notification.
                if(Equals(_updatePreview, value)){
                    return;
                }
                _updatePreview = value;
                this.NotifyOfPropertyChange("UpdateExternalPreview");
            }
        }
        /// <summary>
        /// Tell the main view to update the internal preview.
        /// </summary>
        [JsonIgnore]
        public Action UpdateInternalPreview {
            get { return _updateInternalPreview; }
            set {
                if(Equals(_updateInternalPreview, value)){
                    return;
                }
                _updateInternalPreview = value;
                this.NotifyOfPropertyChange("UpdateInternalPreview");
            }
        }

        /// <summary>
        /// Tell the main view to update the designer.
        /// </summary>
        [JsonIgnore]
        public Action UpdateDesigner {
            get { return _updateDesigner; }
            set {
                if(Equals(_updateDesigner, value)){
                    return;
                }
                _updateDesigner = value;
                this.NotifyOfPropertyChange("UpdateDesigner");
            }
        }
        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Type")]
        [EnumNameField("DomainSubType")]
        public string DomainSubTypeName {
            get { return _domainSubTypeName; }
            set {
                if(string.Equals(_domainSubTypeName, value)){
                    return;
                }
                // Seven properties are derived from or tied to this name, and each one is notified
                // so bound views refresh together.
                _domainSubTypeName = value;
                this.NotifyOfPropertyChange("ReportType");
                this.NotifyOfPropertyChange("ReportTypeName");
                this.NotifyOfPropertyChange("DomainType");
                this.NotifyOfPropertyChange("PreviewEntity");
                this.NotifyOfPropertyChange("DomainTypeName");
                this.NotifyOfPropertyChange("DomainSubType");
                this.NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        [JsonIgnore]
        [OverviewField(10)]
        [FieldToken("Field_Type")]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(this.DomainSubTypeName);
    }
}
