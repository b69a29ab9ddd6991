/*
 * Holds the stored settings of a lot template: its folder, site, status, packaging, equation,
 * tolerance table, sub-type, settings object and the nutrient selection tables and folders it
 * offers. Each id or name property has a private backing field. Its setter returns early on an
 * equal value and otherwise raises change notifications, first for the lookup property computed
 * from it and then for itself. Lookup properties such as Site or Status are left out of JSON and
 * resolve their id on every read, so they keep no state of their own. The constructor fills in
 * empty collections and settings, so a new template starts with non-null containers.
 */
#region Using directives

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion 

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Sealed, so no subclass can override these properties. ForDomainType reports LotTemplate and
    /// RelatedDomainType reports Lot, which ties the template to the entities it describes.
    /// </summary>
    public sealed class LotTemplate : DomainObjectWithCodeDescFolder, IHasNutrientSelectionTableSelection,
        IHasDomainSubType<BestmixLotSubType>, IHasDomainSubType
    {
        private NutrientSelectionTableSelectionValueCollection _nutrientSelectionTables;
        private EntityIdBlobCollection _nutrientSelectionTableFolders;
        private int? _siteId;
        private bool _hasUnlimitedQuantity;
        private Int32? _statusId;
        private int? _nutrientToleranceTableId;
        private Int32? _lotPackagingId;
        private LotTemplateSettings _templateSettings;
        private int? _equationId;
        private string _domainSubTypeName;
        private bool _mandatoryNST;
        private string _nstSelectionTypeName;
        private int? _defaultNutrientSelectionTableId;

        /// <summary>
        /// Assigns through the public setters rather than the fields. The old values are null, so
        /// Equals returns false and each assignment raises its change notification during
        /// construction.
        /// </summary>
        public LotTemplate()
        {
            this.NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
            // The folder collection is created for the Folder domain type, unlike the selection
            // collection, which takes no domain type.
            this.NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder);
            this.TemplateSettings = new LotTemplateSettings();
        }

        [JsonIgnore]
        public override string DomainKey
        {
            // The key is built from Code alone. Two templates with the same code get the same key
            // whatever their folder or site.
            get { return CreateDomainKey(this.Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            // The security key depends only on the folder, which is why the FolderId setter raises
            // a SecurityKey notification.
            get { return CreateSecurityKey(this.FolderId); }
        }

        #region SuperClass Overrides

        [BrowsableAttribute(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get { return base.FolderId; }
            set
            {
                // Compares through the getter, which reads base.FolderId. An unchanged folder
                // skips both the base setter and the SecurityKey notification.
                if (this.FolderId == value)
                    return;
                base.FolderId = value;
                // Raised after the base value is stored, so a listener that reads SecurityKey in
                // response already sees the new folder.
                this.NotifyOfPropertyChange("SecurityKey");
            }
        }

        #endregion

        #region Domain Object Properties

        [DatabaseField]
        [RefMapId(106)]
        public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables
        {
            get { return this._nutrientSelectionTables; }
            set
            {
                // The static Equals counts two nulls or the same instance as equal. Reassigning
                // the current collection, or null over null, raises nothing.
                if (Equals(this._nutrientSelectionTables, value))
                    return;
                this._nutrientSelectionTables = value;
                this.NotifyOfPropertyChange("NutrientSelectionTables");
            }
        }

        [DatabaseField]
        [RefMapId(156)]
        public EntityIdBlobCollection NutrientSelectionTableFolders
        {
            get { return this._nutrientSelectionTableFolders; }
            set
            {
                if (Equals(this._nutrientSelectionTableFolders, value))
                    return;
                this._nutrientSelectionTableFolders = value;
                this.NotifyOfPropertyChange("NutrientSelectionTableFolders");
            }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Site")]
        public int? SiteId
        {
            get { return this._siteId; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a value as different.
                // Clearing a set site notifies once, and clearing it again does nothing.
                if (Nullable.Equals(this._siteId, value))
                    return;
                this._siteId = value;
                // The lookup name is raised before the id, so views bound to Site refresh along
                // with SiteId.
                this.NotifyOfPropertyChange("Site");
                this.NotifyOfPropertyChange("SiteId");
            }
        }

        [JsonIgnore]
        public ListSite Site
        {
            // Resolved from SiteId on each read. Changing SiteId is enough to change what this
            // returns, with no cached object to reset.
            get { return GetListObject<ListSite>(this.SiteId, true); }
        }

        [DatabaseField]
        [FieldToken("Field_UnlimitedQuantity")]
        public bool HasUnlimitedQuantity
        {
            get { return this._hasUnlimitedQuantity; }
            set
            {
                if (this._hasUnlimitedQuantity == value)
                    return;
                this._hasUnlimitedQuantity = value;
                this.NotifyOfPropertyChange("HasUnlimitedQuantity");
            }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Status")]
        public Int32? StatusId
        {
            get { return this._statusId; }
            set
            {
                if (Nullable.Equals(this._statusId, value))
                    return;
                this._statusId = value;
                this.NotifyOfPropertyChange("Status");
                this.NotifyOfPropertyChange("StatusId");
            }
        }

        [JsonIgnore]
        public ListStatus Status
        {
            // Like Site, this is derived on each read. StatusId is the only stored part, which is
            // why its setter also notifies "Status".
            get { return GetListObject<ListStatus>(this.StatusId, true); }
        }
        
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public int? NutrientToleranceTableId
        {
            get { return this._nutrientToleranceTableId; }
            set
            {
                if (Nullable.Equals(this._nutrientToleranceTableId, value))
                    return;
                this._nutrientToleranceTableId = value;
                this.NotifyOfPropertyChange("NutrientToleranceTable");
                this.NotifyOfPropertyChange("NutrientToleranceTableId");
            }
        }

        [JsonIgnore]
        public ListNutrientToleranceTable NutrientToleranceTable
        {
            get { return GetListObject<ListNutrientToleranceTable>(this.NutrientToleranceTableId, true); }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_LotPackaging")]
        public Int32? LotPackagingId
        {
            get { return this._lotPackagingId; }
            set
            {
                if (Nullable.Equals(this._lotPackagingId, value))
                    return;
                this._lotPackagingId = value;
                this.NotifyOfPropertyChange("LotPackaging");
                this.NotifyOfPropertyChange("LotPackagingId");
            }
        }

        [JsonIgnore]
        public ListLotPackaging LotPackaging
        {
            get { return this.GetListObject<ListLotPackaging>(this.LotPackagingId, true); }
        }

        /// <summary>
        /// The settings object is replaced as a whole through this setter. Changes made inside the
        /// existing instance do not pass through here and raise no notification from this class.
        /// </summary>
        [DatabaseField]
        [RefMapId(109)]
        public LotTemplateSettings TemplateSettings
        {
            get { return this._templateSettings; }
            set
            {
                if (Equals(this._templateSettings, value))
                    return;
                this._templateSettings = value;
                this.NotifyOfPropertyChange("TemplateSettings");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType ForDomainType
        {
            // A constant, so it needs no backing field or notification.
            get { return BestmixDomainType.LotTemplate; }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Packaging")]
        public int? EquationId
        {
            get { return this._equationId; }
            set
            {
                if (Nullable.Equals(this._equationId, value))
                    return;
                this._equationId = value;
                this.NotifyOfPropertyChange("Equation");
                this.NotifyOfPropertyChange("EquationId");
            }
        }

        [JsonIgnore]
        public ListEquation Equation
        {
            get { return GetListObject<ListEquation>(this.EquationId, true); }
        }

        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField("DomainSubType")]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get { return this._domainSubTypeName; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and triggers notifications.
                if (string.Equals(this._domainSubTypeName, value, StringComparison.Ordinal))
                    return;
                this._domainSubTypeName = value;
                this.NotifyOfPropertyChange("DomainSubType");
                this.NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Type")]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType
        {
            // Only the name is stored. The sub-type object is looked up from it on every read, so
            // it follows any change to DomainSubTypeName.
            get { return NorrorelDomainSubType.GetByName(this.DomainSubTypeName); }
        }

        [DatabaseField]
        public bool MandatoryNST
        {
            get { return this._mandatoryNST; }
            set
            {
                if (this._mandatoryNST == value)
                    return;
                this._mandatoryNST = value;
                this.NotifyOfPropertyChange("MandatoryNST");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType RelatedDomainType
        {
            // A constant like ForDomainType, but naming Lot rather than LotTemplate.
            get { return BestmixDomainType.Lot; }
        }

        [DatabaseField]
        public string NstSelectionTypeName
        {
            get { return this._nstSelectionTypeName; }
            set
            {
                if (string.Equals(_nstSelectionTypeName, value, StringComparison.Ordinal))
                    return;
                this._nstSelectionTypeName = value;
                this.NotifyOfPropertyChange("NstSelectionType");
                this.NotifyOfPropertyChange("NstSelectionTypeName");
            }
        }

        [JsonIgnore]
        public BestmixNstSelectionType NstSelectionType
        {
            // Only the name is persisted, because this property is left out of JSON and has no
            // DatabaseField. The enum object is looked up from the stored name on each read.
            get { return NorrorelEnum.GetByName<BestmixNstSelectionType>(NstSelectionTypeName); }
            set
            {
                // Compares against the value currently resolved from the name, so assigning the
                // same enum member changes nothing and raises nothing.
                if (Equals(NstSelectionType, value))
                    return;
                // Writes through the name setter, which raises both NstSelectionType and
                // NstSelectionTypeName itself. Assigning null clears the stored name.
                NstSelectionTypeName = value == null ? null : value.Name;
                this.NotifyOfPropertyChange("NstSelectionType");
            }
        }

        [DatabaseField]
        public int? DefaultNutrientSelectionTableId
        {
            get { return this._defaultNutrientSelectionTableId; }
            set
            {
                if (Nullable.Equals(this._defaultNutrientSelectionTableId, value))
                    return;
                this._defaultNutrientSelectionTableId = value;
                // The lookup property is notified before the id, matching the order used by the
                // other id setters.
                this.NotifyOfPropertyChange("DefaultNutrientSelectionTable");
                this.NotifyOfPropertyChange("DefaultNutrientSelectionTableId");
            }
        }

        [JsonIgnore]
        public ListNutrientSelectionTable DefaultNutrientSelectionTable
        {
            get { return this.GetListObject<ListNutrientSelectionTable>(this.DefaultNutrientSelectionTableId, true); }
        }

        #endregion

    }
}
