/*
 * Defines a persisted compliance framework with two filter JSON strings, settings and conditions,
 * each paired with its own Lazy cache of a deserialized ComplianceFrameworkFilter. The
 * Set...FilterJson overloads store the text and replace the matching cache, so the next
 * SettingsFilter or ConditionsFilter read parses the new JSON. Plain property assignment leaves
 * the caches untouched. GetCustomBlobReferences collects the entities named in both JSON strings,
 * plus the folder, into one reference collection, and RemoveCustomBlobReference rejects every
 * removal. The compliance level is kept as a name and resolved on each read.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects
{
    [DomainType(nameof(BestmixDomainType.ComplianceFramework))]
    [ExcludeOfGenericDbOperations(typeof(IBestmixRestDriverOperations))]
    [ExcludeOfGenericDbOperations(typeof(NorrorelDataStructureDbDriver))]
    [Serializable]
    public sealed class ComplianceFramework : DomainObjectWithCodeDescFolder, ICanBeBlockedBySecurity, IHasCustomBlobReferences
    {
        /// <summary>
        /// Parsed forms of the settings and conditions JSON. Its setter method swaps each one for a
        /// fresh Lazy, which is then parsed on the first read.
        /// </summary>
        Lazy<IFilter> _settingsFilterCache;
        Lazy<IFilter> _conditionsFilterCache;


        public ComplianceFramework()
        {
            // Both JSON fields are still null here, so SettingsFilter and ConditionsFilter return
            // null until a filter is set, for example through SetDefaultFilters.
            _settingsFilterCache = new Lazy<IFilter>(DeserializeSettingsFilterBlob);
            _conditionsFilterCache = new Lazy<IFilter>(DeserializeConditionsFilterBlob);

            // Settings starts as a new object, so it is non-null on a fresh framework.
            Settings = new ComplianceFrameworkSettings();
        }

        //////////////////////////////////////////////////////////////////////////
        // Properties that override NorrorelObject
        #region NorrorelObject
        [Browsable(false)]
        [DatabaseField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        [RefMapId(48)]
        public override int FolderId
        {
            get { return _FolderId; }
            // A FolderId change also announces Folder and SecurityKey, which are computed from it.
            // Equal values return before any notification.
            set
            {
                if (this._FolderId == value) return;

                this._FolderId = value;
                NotifyOfPropertyChange("Folder");
                NotifyOfPropertyChange("SecurityKey");
                NotifyOfPropertyChange("FolderId");
            }
        }

        [JsonIgnore]
        [OverviewField(4d, "DisplayValue")]
        [FieldToken("Field_Folder")]
        public override ListFolder Folder
        {
            get { return GetListObject<ListFolder>(FolderId, true); }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(Code);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // Derived only from FolderId, so it changes whenever the folder does.
                return CreateSecurityKey(FolderId);
            }
        }
        #endregion
        //////////////////////////////////////////////////////////////////////////

        #region Properties


        int _FolderId;
        bool _IsActive;
        [DatabaseField]
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (_IsActive == value) { return; }
                this._IsActive = value;
                NotifyOfPropertyChange("IsActive");
            }
        }

        string _ComplianceLevelName;
        [DatabaseField]
        [EnumNameField(nameof(Code))]
        [ProtectedField]
        public string ComplianceLevelName
        {
            get { return _ComplianceLevelName; }
            // ComplianceLevel is looked up from this name, so both are announced as changed.
            set
            {
                // Ordinal comparison, so names that differ only in case count as a change.
                if (string.Equals(_ComplianceLevelName, value, StringComparison.Ordinal)) { return; }

                this._ComplianceLevelName = value;
                NotifyOfPropertyChange("ComplianceLevel");
                NotifyOfPropertyChange("ComplianceLevelName");
            }
        }

        [JsonIgnore]
        public BestmixComplianceLevel ComplianceLevel
        {
            get
            {
                // Looked up by name on every read with nothing cached, so it follows the current
                // ComplianceLevelName.
                return BestmixComplianceLevel.GetByName(ComplianceLevelName);
            }
        }

        string _SettingsFilterJson;
        [DatabaseField]
        [RefMapId(158)]
        public string SettingsFilterJson
        {
            get { return _SettingsFilterJson; }
            // Direct assignment does not refresh _settingsFilterCache. After SettingsFilter has
            // been read, only SetSettingsFilterJson brings the parsed filter back in line with the
            // text.
            set
            {
                if (string.Equals(_SettingsFilterJson, value, StringComparison.Ordinal)) { return; }
                this._SettingsFilterJson = value;
                NotifyOfPropertyChange("SettingsFilterJson");
            }
        }

        ComplianceFrameworkSettings _Settings;
        [DatabaseField]
        [RefMapIgnore]
        public ComplianceFrameworkSettings Settings
        {
            get { return _Settings; }
            set
            {
                // object.Equals tolerates null on either side; an equal value raises no
                // notification.
                if (object.Equals(_Settings, value)) { return; }

                this._Settings = value;
                NotifyOfPropertyChange("Settings");
            }
        }

        [JsonIgnore]
        public IFilter SettingsFilter { get { return _settingsFilterCache.Value; } }

        string _ConditionsFilterJson;
        [DatabaseField]
        [RefMapId(159)]
        public string ConditionsFilterJson
        {
            get { return _ConditionsFilterJson; }
            // As with the settings JSON, assigning here keeps any earlier ConditionsFilter parse;
            // SetConditionsFilterJson replaces both the text and the cache.
            set
            {
                if (string.Equals(_ConditionsFilterJson, value, StringComparison.Ordinal)) { return; }
                this._ConditionsFilterJson = value;
                NotifyOfPropertyChange("ConditionsFilterJson");
            }
        }

        [JsonIgnore]
        public IFilter ConditionsFilter { get { return _conditionsFilterCache.Value; } }

        bool _BlockedBySecurity;
        public bool BlockedBySecurity
        {
            get { return _BlockedBySecurity; }
            set
            {
                if (_BlockedBySecurity == value) { return; }
                this._BlockedBySecurity = value;
                NotifyOfPropertyChange("BlockedBySecurity");
            }
        }

        /// <summary>
        /// Both filters get a new ComplianceFrameworkFilter with one empty
        /// ComplianceFrameworkFilterGroup, and both caches are reset.
        /// </summary>
        public void SetDefaultFilters()
        {
            SetSettingsFilterJson(new ComplianceFrameworkFilter(new ComplianceFrameworkFilterGroup()));
            SetConditionsFilterJson(new ComplianceFrameworkFilter(new ComplianceFrameworkFilterGroup()));
        }

        public void SetSettingsFilterJson(IFilter value)
        {
            // A null value, or anything that is not a BlobObject, is stored as null JSON, so
            // SettingsFilter later returns null.
            SetSettingsFilterJson((value as BlobObject)?.ToDbJson());
        }

        public void SetSettingsFilterJson(string json)
        {
            SettingsFilterJson = json;
            // Binding a new Lazy drops the old parse; nothing is deserialized until SettingsFilter
            // is read.
            _settingsFilterCache = new Lazy<IFilter>(DeserializeSettingsFilterBlob);
        }

        public void SetConditionsFilterJson(IFilter value)
        {
            SetConditionsFilterJson((value as BlobObject)?.ToDbJson());
        }

        public void SetConditionsFilterJson(string json)
        {
            ConditionsFilterJson = json;
            _conditionsFilterCache = new Lazy<IFilter>(DeserializeConditionsFilterBlob);
        }

        IFilter DeserializeSettingsFilterBlob()
        {
            var json = SettingsFilterJson;
            // Null JSON gives a null filter; other text is parsed as a ComplianceFrameworkFilter.
            return json == null? null: json.FromJson<ComplianceFrameworkFilter>();
        }

        IFilter DeserializeConditionsFilterBlob()
        {
            var json = ConditionsFilterJson;
            return json == null? null: json.FromJson<ComplianceFrameworkFilter>();
        }

        #endregion

        #region ICanBeReferencedByOtherObjects

        public NorrorelObservableCollection<Dtos.UsedEntity> UsedEntities
        {
            get { return _UsedEntities; }
            set
            {
                if (object.Equals(_UsedEntities, value)) { return; }

                this._UsedEntities = value;
                NotifyOfPropertyChange("UsedEntities");
            }
        }
        NorrorelObservableCollection<Dtos.UsedEntity> _UsedEntities;


        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection blobRefs = new EntityBlobReferenceCollection();

            // Both JSON strings are scanned with the product query definition name, and their
            // references stay apart under their own field names.
            var settingsUsedEntities = FilterReferenceHelper.GetUsedEntities(SettingsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name);
            var conditionsUsedEntities = FilterReferenceHelper.GetUsedEntities(ConditionsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name);
            // Grouped by domain type name, so each type yields one collection. Ids 4 and 9 of one
            // type plus id 2 of another give two merged collections, all with cascade delete.
            foreach (var group in settingsUsedEntities.GroupBy((x) => x.DomainTypeName))
            {
                blobRefs.Merge(new EntityBlobReferenceCollection("SettingsFilterJson", NorrorelDomainType.GetByName(group.Key), group.Select((x) => x.Id), NorrorelForeignKeyDeleteAction.CascadeDelete));
            }

            foreach (var group in conditionsUsedEntities.GroupBy((x) => x.DomainTypeName))
            {
                blobRefs.Merge(new EntityBlobReferenceCollection("ConditionsFilterJson", NorrorelDomainType.GetByName(group.Key), group.Select((x) => x.Id), NorrorelForeignKeyDeleteAction.CascadeDelete));
            }

            // The folder reference is filed under the ConditionsFilterJson field name, again with
            // cascade delete.
            blobRefs.Merge(new EntityBlobReferenceCollection("ConditionsFilterJson", BestmixDomainType.Folder, new[] { FolderId }, NorrorelForeignKeyDeleteAction.CascadeDelete));


            return blobRefs;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Always throws a database NorrorelException, so no single reference can be detached
            // from a framework and no count is ever returned.
            throw new Norrorel.Framework.Exceptions.NorrorelException(NorrorelExceptionCode.Database, $"Cannot remove a blocking relation on {nameof(ComplianceFramework)}", null, null, null);
        }
        #endregion
    }
}
