/*
 * Defines a persisted compendium rule whose product-filter conditions are stored as a JSON string,
 * with a lazily deserialized IFilter view of that string. Writes go through
 * SetConditionsFilterJson, which stores the JSON and replaces the Lazy cache so the next
 * ConditionsFilter read parses the new text. GetCustomBlobReferences gathers the entities named
 * inside that JSON, the folder and the linked compendium libraries into one reference collection.
 * RemoveCustomBlobReference refuses every removal. Setters skip equal values and also announce
 * values derived from the one that changed.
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
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects
{
    [DomainType(nameof(BestmixDomainType.CompendiumRule))]
    [ExcludeOfGenericDbOperations(typeof(IBestmixRestDriverOperations))]
    [ExcludeOfGenericDbOperations(typeof(NorrorelDataStructureDbDriver))]
    [Serializable]
    public class CompendiumRule : DomainObjectWithCodeDescFolder, ICanBeBlockedBySecurity, IHasCustomBlobReferences
    {
        /// <summary>
        /// Holds the parsed form of ConditionsFilterJson. Each SetConditionsFilterJson call
        /// replaces it, and it is only evaluated on the first ConditionsFilter read after that.
        /// </summary>
        Lazy<IFilter> _conditionsFilterCache;

        public CompendiumRule ()
        {
            // Starts with an empty library collection so GetCustomBlobReferences can merge its
            // references without a null check.
            CompendiumLibraries = new BlockingEntityIdWithSequenceCollection();

            // Seeds the rule with the JSON of an empty ProductFilter, so ConditionsFilter yields a
            // ProductFilter rather than null on a new object.
            SetConditionsFilterJson(new ProductFilter());
            // Binds the cache to the JSON stored just above; nothing is parsed until
            // ConditionsFilter is read.
            _conditionsFilterCache = new Lazy<IFilter>(DeserializeConditionsFilterBlob);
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
            // Folder and SecurityKey are both computed from FolderId, so they are announced
            // together with it. An equal value returns before any notification.
            set
            {
                if (this._FolderId == value) return;

                this._FolderId = value ;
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
            // Resolved from the current FolderId on each read rather than stored.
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
                // Depends only on FolderId, so moving the rule to another folder changes this key.
                return CreateSecurityKey(FolderId);
            }
        }
        #endregion
        //////////////////////////////////////////////////////////////////////////

        #region Properties

        int _FolderId;
        [DatabaseField]
        [RefMapId(159)]
        public string ConditionsFilterJson
        {
            get { return _ConditionsFilterJson; }
            // Assigning here directly does not reset _conditionsFilterCache. Once ConditionsFilter
            // has been read, it keeps the earlier parse; the SetConditionsFilterJson overloads
            // update both.
            set
            {
                // Ordinal comparison, so only an exact character match counts as unchanged.
                if (string.Equals(_ConditionsFilterJson, value, StringComparison.Ordinal)) { return; }
                this._ConditionsFilterJson = value;
                NotifyOfPropertyChange("ConditionsFilterJson");
            }
        }
        string _ConditionsFilterJson;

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
        /// Replaces the conditions with a ProductFilter holding one empty ProductFilterGroup,
        /// unlike the constructor's filter with no group.
        /// </summary>
        public void SetDefaultFilters()
        {
            SetConditionsFilterJson(new ProductFilter(new ProductFilterGroup()));
        }

        public void SetConditionsFilterJson(IFilter value)
        {
            // A null value, or one that is not a BlobObject, becomes null JSON, which later makes
            // ConditionsFilter return null.
            SetConditionsFilterJson((value as BlobObject)?.ToDbJson());
        }

        public void SetConditionsFilterJson(string json)
        {
            ConditionsFilterJson = json;
            // A fresh Lazy drops any parse of the old text; the next ConditionsFilter read
            // deserializes the JSON stored on the line above.
            _conditionsFilterCache = new Lazy<IFilter>(DeserializeConditionsFilterBlob);
        }

        IFilter DeserializeConditionsFilterBlob()
        {
            var json = ConditionsFilterJson;
            // Null JSON maps to a null filter; any other text is parsed as a ProductFilter.
            return json == null? null: json.FromJson<ProductFilter>();
        }

        #endregion

        #region ICanBeReferencedByOtherObjects

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public MultiLanguageText AnimalSpecies
        {
            get { return _AnimalSpecies; }
            set
            {
                if (_AnimalSpecies == value) { return; }

                this._AnimalSpecies = value;
                NotifyOfPropertyChange("AnimalSpecies");
            }
        }
        MultiLanguageText _AnimalSpecies;

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public MultiLanguageText UseLevel
        {
            get { return _UseLevel; }
            set
            {
                if (_UseLevel == value) { return; }

                this._UseLevel = value;
                NotifyOfPropertyChange("UseLevel");
            }
        }
        MultiLanguageText _UseLevel;

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public MultiLanguageText FeedType
        {
            get { return _FeedType; }
            set
            {
                if (_FeedType == value) { return; }

                this._FeedType = value;
                NotifyOfPropertyChange("FeedType");
            }
        }
        MultiLanguageText _FeedType;

        public NorrorelObservableCollection<Dtos.UsedEntity> UsedEntities
        {
            get { return _UsedEntities; }
            set
            {
                // object.Equals compares without throwing when either side is null.
                if (object.Equals(_UsedEntities, value)) { return; }

                this._UsedEntities = value;
                NotifyOfPropertyChange("UsedEntities");
            }
        }
        NorrorelObservableCollection<Dtos.UsedEntity> _UsedEntities;

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection blobRefs = new EntityBlobReferenceCollection();

            // Extracts the entity references embedded in the stored conditions JSON, read with the
            // product query definition name.
            var conditionsUsedEntities = FilterReferenceHelper.GetUsedEntities(ConditionsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name);
            // Produces one reference collection per referenced domain type. For example, ids 3 and
            // 7 of type A plus id 5 of type B give two groups, merged as (A: 3, 7) and (B: 5),
            // each with cascade delete.
            foreach (var group in conditionsUsedEntities.GroupBy((x) => x.DomainTypeName))
            {
                blobRefs.Merge(new EntityBlobReferenceCollection("ConditionsFilterJson", NorrorelDomainType.GetByName(group.Key), group.Select((x) => x.Id), NorrorelForeignKeyDeleteAction.CascadeDelete));
            }

            // The folder reference is also filed under the ConditionsFilterJson field name, with
            // cascade delete.
            blobRefs.Merge(new EntityBlobReferenceCollection("ConditionsFilterJson", BestmixDomainType.Folder, new[] { FolderId }, NorrorelForeignKeyDeleteAction.CascadeDelete));

            // The library collection reports its own references, labelled with the
            // CompendiumLibraries property name.
            blobRefs.Merge(CompendiumLibraries.GetCustomBlobReferences(nameof(CompendiumLibraries)));

            return blobRefs;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Every call throws a database NorrorelException, so no single reference can be
            // detached from a rule and the int result is never returned.
            throw new Norrorel.Framework.Exceptions.NorrorelException(NorrorelExceptionCode.Database, $"Cannot remove a blocking relation on {nameof(CompendiumRule)}", null, null, null);
        }

        [DatabaseField]
        [RefMapId(162)]
        public BlockingEntityIdWithSequenceCollection CompendiumLibraries
        {
            get { return _CompendiumLibraries; }
            set
            {
                if (object.Equals(_CompendiumLibraries, value)) { return; }

                this._CompendiumLibraries = value;
                NotifyOfPropertyChange("CompendiumLibraries");
            }
        }
        Blobs.BlockingEntityIdWithSequenceCollection _CompendiumLibraries;

        #endregion
    }
}
