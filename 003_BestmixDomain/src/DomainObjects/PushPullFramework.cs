/*
 * Defines a push-pull framework record that carries formula and ingredient settings and a filter
 * stored as JSON, filed under a folder and keyed by its code. The subtype name, matched against
 * "Recipes" and "Ingredients" below, decides which filter class the JSON is parsed into and which
 * default filter is built. The parsed filter is cached in a Lazy that only SetFilterJson rebuilds,
 * so filter changes should go through that method for Filter to follow them. When blob references
 * are requested, the entities named in the filter JSON are recomputed into UsedEntities and
 * reported, together with the folder, as blocking references that cannot be removed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class PushPullFramework : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixPushPullFrameworkType>, IHasCustomBlobReferences
    {
        #region Private fields
        /// <summary>
        /// Holds the parsed filter, so FilterJson is parsed only on the first read of Filter after
        /// construction or after the latest SetFilterJson call.
        /// </summary>
        private Lazy<IFilter> _filterCache;
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Starts with an empty used-entity list and new settings objects, so these properties are
        /// non-null on a new instance; the filter stays unparsed until it is read.
        /// </summary>
        public PushPullFramework()
        {
            _filterCache = new Lazy<IFilter>(DeserializeFilterBlob);
            UsedEntities = new NorrorelObservableCollection<UsedEntity>();
            FormulaPushPullSettings = new FormulaPushPullSettings();
            IngredientPushPullSettings = new IngredientPushPullSettings();
        }
        #endregion Constructor

        #region Folder properties

        private int _folderId;
        [Browsable(false)]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public override int FolderId
        {
            get => (_folderId);
            set
            {
                if (_folderId == value)
                    return;

                _folderId = value;
                // Folder and SecurityKey both derive from the folder id, so they are announced
                // with it.
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        [JsonIgnore]
        [OverviewField(4, nameof(DisplayValue))]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public override ListFolder Folder => GetListObject<ListFolder>(_folderId, true);

        #endregion Folder properties

        #region Public properties

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
        #endregion Public properties

        #region Public members
        private string _domainSubTypeName;
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        [EnumNameField(nameof(DomainSubType))]
        public string DomainSubTypeName
        {
            get => (_domainSubTypeName);
            set
            {
                // Ordinal comparison: a name differing only in case counts as a change and matches
                // neither "Recipes" nor "Ingredients" in the exact switch cases below.
                if (String.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
                    return;
                _domainSubTypeName = value;
                // The explicit interface member is notified under its interface-qualified name and
                // the typed DomainSubType separately, because both read the same name string.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDomainSubType.DomainSubType");
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }
        
        [JsonIgnore]
        [OverviewField(10)]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        NorrorelDomainSubType IHasDomainSubType.DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        [JsonIgnore]
        public BestmixPushPullFrameworkType DomainSubType => BestmixPushPullFrameworkType.GetByName(DomainSubTypeName);

        private FormulaPushPullSettings _formulaPushPullSettings;
        [DatabaseField]
        public FormulaPushPullSettings FormulaPushPullSettings
        {
            get => (_formulaPushPullSettings);
            set
            {
                // Static Equals defers to the settings type's Equals, so assigning an equal
                // settings object raises no notification.
                if (Equals(_formulaPushPullSettings, value))
                    return;

                _formulaPushPullSettings = value;
                NotifyOfPropertyChange(nameof(FormulaPushPullSettings));
            }
        }

        private IngredientPushPullSettings _ingredientPushPullSettings;
        [DatabaseField]
        public IngredientPushPullSettings IngredientPushPullSettings
        {
            get => (_ingredientPushPullSettings);
            set
            {
                if (Equals(_ingredientPushPullSettings, value))
                    return;

                _ingredientPushPullSettings = value;
                NotifyOfPropertyChange(nameof(IngredientPushPullSettings));
            }
        }

        private string _filterJson;
        [DatabaseField]
        [RefMapId(157)]
        public string FilterJson
        {
            get => (_filterJson);
            set
            {
                if (String.Equals(_filterJson, value, StringComparison.Ordinal))
                    return;

                _filterJson = value;
                NotifyOfPropertyChange(nameof(FilterJson));
            }
        }

        /// <summary>
        /// Returns the cached parse, so JSON assigned straight to FilterJson is seen here only once
        /// SetFilterJson replaces the cache.
        /// </summary>
        [JsonIgnore]
        public IFilter Filter => _filterCache.Value;

        private NorrorelObservableCollection<UsedEntity> _usedEntities;
        public NorrorelObservableCollection<UsedEntity> UsedEntities
        {
            get => (_usedEntities);
            set
            {
                if (Equals(_usedEntities, value))
                    return;

                _usedEntities = value;
                NotifyOfPropertyChange(nameof(UsedEntities));
            }
        }

        /// <summary>
        /// Builds an empty filter group for the subtype and stores it through SetFilterJson; any
        /// other subtype name leaves FilterJson and the cache unchanged.
        /// </summary>
        public void SetDefaultFilter()
        {
            switch (DomainSubTypeName)
            {
                case "Recipes":
                    SetFilterJson(new FormulaPushPullFrameworkFilter(new FormulaPushPullFrameworkFilterGroup()));
                    break;
                case "Ingredients":
                    SetFilterJson(new IngredientPushPullFrameworkFilter(new IngredientPushPullFrameworkFilterGroup(), IngredientCustomerSpecificFilter.All));
                    break;
            }
        }

        public void SetFilterJson(IFilter value)
        {
            // Serialized through BlobObject: a null filter gives null JSON, which later parses to
            // a null Filter, and a filter that is not a BlobObject throws on the cast.
            SetFilterJson(((BlobObject)value)?.ToDbJson());
        }

        public void SetFilterJson(string json)
        {
            FilterJson = json;
            // Replacing the Lazy makes the next Filter read parse the new JSON instead of
            // returning the earlier result.
            _filterCache = new Lazy<IFilter>(DeserializeFilterBlob);
        }

        /// <summary>
        /// Uses the subtype name current at the first Filter read; null JSON or an unrecognised
        /// subtype returns null.
        /// </summary>
        private IFilter DeserializeFilterBlob()
        {
            switch (DomainSubTypeName)
            {
                case "Recipes":
                    return FilterJson?.FromJson<FormulaPushPullFrameworkFilter>();
                case "Ingredients":
                    return FilterJson?.FromJson<IngredientPushPullFrameworkFilter>();
                default:
                    return null;
            }
        }

        #endregion Public members
        #region Custom blob references
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var customBlobReferenceCollection = new EntityBlobReferenceCollection();

            // Recomputed from the current FilterJson on every call, read with the recipe query
            // definition name; assigning the property also raises a UsedEntities change.
            UsedEntities = FilterReferenceHelper.GetUsedEntities(FilterJson, BestmixQueryDefinitionType.RecipeQueryDefinition.Name);

            // One collection per domain type name: two used entities of one type and one of
            // another give two collections, all under the FilterJson field with the Block action.
            var groupings = UsedEntities.GroupBy(x => x.DomainTypeName);
            foreach (var grouping in groupings)
                customBlobReferenceCollection.Merge(new EntityBlobReferenceCollection("FilterJson", NorrorelDomainType.GetByName(grouping.Key), grouping.Select(x => x.Id), NorrorelForeignKeyDeleteAction.Block));

            // The folder is always added as a blocking reference, so even a filter with no used
            // entities yields one entry.
            customBlobReferenceCollection.Merge(new EntityBlobReferenceCollection("FilterJson", BestmixDomainType.Folder, new[] { FolderId }, NorrorelForeignKeyDeleteAction.Block));

            return customBlobReferenceCollection;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Every reference built above uses Block, and removal is refused with a database
            // exception for any type and id.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on PushPullFramework");
        }
        #endregion Custom blob references
    }

}
