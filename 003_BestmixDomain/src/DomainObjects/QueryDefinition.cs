/*
 * QueryDefinition keeps a saved filter as JSON text in FilterJson and turns it back into a
 * concrete filter object on the first read of Filter. DomainSubTypeName decides which filter class
 * is built. Property setters raise change notifications for the computed properties that depend on
 * them, such as DomainKey, SecurityKey and the type properties. GetCustomBlobReferences reads the
 * JSON again to find the entities the filter points to, then reports them together with the folder
 * and any owning user. The row classes after it hold per-animal ration data, and each takes its
 * values through its constructor.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Exceptions;

#nullable disable
namespace Bestmix.Domain.DomainObjects
{
    public sealed class QueryDefinition : DomainObjectWithCodeDescFolder, IHasIsPrivate,
        IHasDomainSubType<BestmixQueryDefinitionType>, IQueryDefinition, IHasCustomBlobReferences
    {
        /// <summary>
        /// Holds the filter built from FilterJson. Assigning FilterJson directly leaves this cache
        /// as it is; only SetFilterJson puts in a new Lazy, so that the next Filter read
        /// deserializes the current text.
        /// </summary>
        private Lazy<IFilter> _filterCache;
        private int _folderId;
        private int? _userId;
        private string _domainSubTypeName;
        private string _filterJson;
        private NorrorelObservableCollection<UsedEntity> _usedEntities;

        public QueryDefinition()
        {
            // Nothing is deserialized here. The Lazy runs on the first Filter read, so
            // DomainSubTypeName and FilterJson assigned after construction are the values it uses.
            _filterCache = new Lazy<IFilter>(DeserializeFilterBlob);
            UsedEntities = new NorrorelObservableCollection<UsedEntity>();
        }

        [Browsable(false)]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        [RefMapId(48)]
        public override int FolderId
        {
            get => _folderId;
            set
            {
                // Returning on an equal value keeps the change notifications below from firing
                // when nothing changed.
                if (_folderId == value) return;
                _folderId = value;
                // Folder and SecurityKey are both computed from FolderId, so bindings on them must
                // be told to refresh.
                NotifyOfPropertyChange(() => Folder);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange();
            }
        }


        [Newtonsoft.Json.JsonIgnore]
        [OverviewField(4, nameof(DisplayValue))]
        [FieldToken("Field_Folder")]
        public override ListFolder Folder => GetListObject<ListFolder>(FolderId);
        
        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey
            => CreateDomainKey(Code, UserId, DomainSubTypeName);

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey
            => CreateSecurityKey(FolderId, UserId);
        
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [RefMapId(44)]
        public int? UserId
        {
            get => _userId;
            set
            {
                if (_userId == value) return;
                _userId = value;
                // DomainKey, SecurityKey, User and both visibility flags are computed from UserId,
                // so each one is notified.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => User);
                NotifyOfPropertyChange(() => IsPrivate);
                NotifyOfPropertyChange(() => IsPublic);
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ListUser User => GetListObject<ListUser>(UserId);

        /// <summary>
        /// A definition is private exactly when it has a user. For example, UserId 5 gives
        /// IsPrivate true and IsPublic false, while a null UserId gives the reverse.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsPrivate
            => UserId.HasValue;

        [Newtonsoft.Json.JsonIgnore]
        [OverviewField(11)]
        [FieldToken("Field_Public")]
        public bool IsPublic
            => !IsPrivate;

        
        [DomainKeyField(3)]
        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                // string.Equals is ordinal and handles null, so assigning null over null raises no
                // notifications.
                if (string.Equals(_domainSubTypeName, value)) return;
                _domainSubTypeName = value;
                NotifyOfPropertyChange(() => DomainKey);
                // DomainSubType, QueryDefinitionType, DomainType and DomainTypeName are all
                // computed from this name, so each needs a refresh.
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => QueryDefinitionType);
                NotifyOfPropertyChange(() => DomainType);
                NotifyOfPropertyChange(() => DomainTypeName);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [OverviewField(10)]
        [FieldToken("Field_Type")]
        public NorrorelDomainSubType DomainSubType
            => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        [Newtonsoft.Json.JsonIgnore]
        public BestmixQueryDefinitionType QueryDefinitionType
            => BestmixQueryDefinitionType.GetByName(DomainSubTypeName);

        [Newtonsoft.Json.JsonIgnore]
        [NonDatabaseField]
        [EnumNameField(nameof(DomainType))]
        [FieldToken("Field_Type")]
        public string DomainTypeName
            => DomainType.Name;

        /// <summary>
        /// Computed along the chain DomainSubTypeName, then QueryDefinitionType, then this value,
        /// and DomainTypeName reads its Name.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken("Field_Type")]
        public NorrorelDomainType DomainType
            => QueryDefinitionType.GetDomainTypeForDynamicSelections();

        [DatabaseField]
        [RefMapId(157)]
        public string FilterJson
        {
            get => _filterJson;
            set
            {
                if (string.Equals(_filterJson, value)) return;
                _filterJson = value;
                NotifyOfPropertyChange(() => FilterJson);
            }
        }

        /// <summary>
        /// Returns the cached result of DeserializeFilterBlob, which is null when FilterJson or
        /// DomainSubTypeName is null. If the factory throws for an unknown subtype, Lazy caches
        /// that exception and rethrows it on later reads until SetFilterJson replaces the cache.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IFilter Filter => _filterCache.Value;

        public void SetDefaultFilter()
        {
            // The subtype has to be assigned before a default filter can be picked. A name that
            // matches none of the five cases reaches the default branch and throws.
            Norrorel.Framework.Exceptions.Ensure.That(DomainSubTypeName != null);
            switch (DomainSubTypeName)
            {
                case "IngredientQueryDefinition":
                    // Each default filter starts with an empty filter group. The ingredient,
                    // recipe and used-in-recipe filters also get the All customer-specific
                    // setting.
                    SetFilterJson(new IngredientFilter(new IngredientFilterGroup(), IngredientCustomerSpecificFilter.All));
                    break;
                case "RecipeQueryDefinition":
                    SetFilterJson(new RecipeFilter(new RecipeFilterGroup(), RecipeCustomerSpecificFilter.All));
                    break;
                case "UsedInRecipeQueryDefinition":
                    SetFilterJson(new UsedInRecipeFilter(new UsedInRecipeFilterGroup(),
                        RecipeCustomerSpecificFilter.All));
                    break;
                case "ProductQueryDefinition":
                    SetFilterJson(new ProductFilter(new ProductFilterGroup()));
                    break;
                case "RationQueryDefinition":
                    SetFilterJson(new RationFilter(new RationFilterGroup()));
                    break;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// The filter must be a BlobObject or the cast throws. A null filter passes null on through
        /// the conditional access, which clears FilterJson and makes Filter null.
        /// </summary>
        public void SetFilterJson(IFilter value) => SetFilterJson(((BlobObject)value)?.ToDbJson());

        public void SetFilterJson(string json)
        {
            FilterJson = json;
            // A fresh Lazy drops any filter or exception cached for the old JSON.
            _filterCache = new Lazy<IFilter>(DeserializeFilterBlob);
        }

        private IFilter DeserializeFilterBlob()
        {
            // A null subtype gives a null filter whatever the JSON holds. For a known subtype,
            // null JSON gives null through the conditional access, and any other name throws
            // ArgumentOutOfRangeException.
            return DomainSubTypeName switch
            {
                "IngredientQueryDefinition" => FilterJson?.FromJson<IngredientFilter>(),
                "RecipeQueryDefinition" => FilterJson?.FromJson<RecipeFilter>(),
                "UsedInRecipeQueryDefinition" => FilterJson?.FromJson<UsedInRecipeFilter>(),
                "ProductQueryDefinition" => FilterJson?.FromJson<ProductFilter>(),
                "RationQueryDefinition" => FilterJson?.FromJson<RationFilter>(),
                null => null,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public NorrorelObservableCollection<UsedEntity> UsedEntities
        {
            get => _usedEntities;
            set
            {
                if (Equals(_usedEntities, value)) return;
                _usedEntities = value;
                NotifyOfPropertyChange(() => UsedEntities);
            }
        }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var returnObj = new EntityBlobReferenceCollection();

            // This call has a side effect: it replaces UsedEntities with a list worked out from
            // the current FilterJson and subtype, which raises a change notification when the
            // collection differs.
            UsedEntities = FilterReferenceHelper.GetUsedEntities(FilterJson, DomainSubTypeName);

            // There is one reference collection per domain type name. For example, two used
            // entities of one type with ids 4 and 7 and one of another type with id 2 give two
            // collections, holding 4 and 7 and holding 2.
            var groups = UsedEntities.GroupBy(x => x.DomainTypeName);

            foreach (var groupByEntityType in groups)
                returnObj.Merge(new EntityBlobReferenceCollection(nameof(FilterJson),
                    NorrorelDomainType.GetByName(groupByEntityType.Key),
                    groupByEntityType.Select(x => x.Id), NorrorelForeignKeyDeleteAction.Blocking));

            // The folder reference is added every time and blocks deletion of the folder.
            returnObj.Merge(new EntityBlobReferenceCollection(nameof(FilterJson), BestmixDomainType.Folder, new[] { FolderId }, NorrorelForeignKeyDeleteAction.Blocking));

            // Only private definitions reference a user. That link uses Cascade instead of
            // Blocking.
            if (UserId.HasValue)
                returnObj.Merge(new EntityBlobReferenceCollection(nameof(FilterJson), BestmixDomainType.User,
                    new[] { UserId.Value }, NorrorelForeignKeyDeleteAction.Cascade));

            return returnObj;
        }

        /// <summary>
        /// Throws for every domain type and id, so no reference can be removed through this method.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            throw new NorrorelException(NorrorelExceptionCode.Database,
                $"Cannot remove a blocking relation on {nameof(QueryDefinition)}");
        }
    }

    /// <summary>
    /// Holds one animal's analysis result: its code, livestock stage, optional total weight basis,
    /// and the balance material and nutrient rows. The constructor stores the lists it receives as
    /// they are, without copying them.
    /// </summary>
    public class RationIndividualAnimalCalculateAnalysisRow
    {
        public RationIndividualAnimalCalculateAnalysisRow(string animalCode, int liveStockStageId,
            double? totalWeightBasis,
            List<RationIndividualAnimalCalculateAnalysisBalanceMaterialRow> balanceMaterials,
            List<RationIndividualAnimalCalculateAnalysisBalanceNutrientRow> nutrients)
        {
            AnimalCode = animalCode;
            LivestockStageId = liveStockStageId;
            TotalWeightBasis = totalWeightBasis;
            BalanceMaterials = balanceMaterials;
            Nutrients = nutrients;
        }

        public string AnimalCode { get; set; }
        public int LivestockStageId { get; set; }
        public double? TotalWeightBasis { get; set; }

        public List<RationIndividualAnimalCalculateAnalysisBalanceMaterialRow> BalanceMaterials
        {
            get;
            set;
        }

        public List<RationIndividualAnimalCalculateAnalysisBalanceNutrientRow> Nutrients { get; set; }
    }

    /// <summary>
    /// Holds one animal's feeding entry: its code, identifier, livestock stage and parameter
    /// values. The parameter collection is stored as passed.
    /// </summary>
    public class RationIndividualAnimalFeedingRow
    {
        public RationIndividualAnimalFeedingRow(string animalCode, string animalIdentifier, int liveStockStageId,
            ParameterValueCollection parameterValues)
        {
            AnimalCode = animalCode;
            AnimalIdentifier = animalIdentifier;
            LivestockStageId = liveStockStageId;
            ParameterValues = parameterValues;
        }

        public string AnimalCode { get; set; }
        public string AnimalIdentifier { get; set; }
        public int LivestockStageId { get; set; }
        public ParameterValueCollection ParameterValues { get; set; }
    }

    /// <summary>
    /// Holds one balance material of an animal's analysis, named by material type name and id, with
    /// an optional absolute amount.
    /// </summary>
    public class RationIndividualAnimalCalculateAnalysisBalanceMaterialRow
    {
        public RationIndividualAnimalCalculateAnalysisBalanceMaterialRow(string materialTypeName, int id,
            double? visualAmountAbsolute)
        {
            MaterialTypeName = materialTypeName;
            Id = id;
            VisualAmountAbsolute = visualAmountAbsolute;
        }

        public string MaterialTypeName { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// Built from MaterialTypeName and Id on every read and left out of JSON, so only the name
        /// and id are serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        public double? VisualAmountAbsolute { get; set; }
    }

    /// <summary>
    /// Holds one nutrient of an animal's analysis. The three flags are stored exactly as given to
    /// the constructor.
    /// </summary>
    public class RationIndividualAnimalCalculateAnalysisBalanceNutrientRow
    {
        public RationIndividualAnimalCalculateAnalysisBalanceNutrientRow(int nutrientId, bool onProduct,
            bool onDryMatter, bool onReference)
        {
            NutrientId = nutrientId;
            OnProduct = onProduct;
            OnDryMatter = onDryMatter;
            OnReference = onReference;
        }

        public int NutrientId { get; set; }
        public bool OnProduct { get; set; }
        public bool OnDryMatter { get; set; }
        public bool OnReference { get; set; }
    }
}
