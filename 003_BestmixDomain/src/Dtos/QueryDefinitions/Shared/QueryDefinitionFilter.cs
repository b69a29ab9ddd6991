/*
 * Filter clause that embeds another query definition by id and subtype name, together with that
 * definition's filter stored as JSON. The JSON is deserialised lazily into a RecipeFilter or a
 * UsedInRecipeFilter, chosen by subtype. Only SetFilterJson rebuilds the cached filter, so writing
 * FilterJson directly after Filter has been read leaves the old object in place.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class QueryDefinitionFilter : IFilterClause
    {
        /// <summary>
        /// Created in each constructor and replaced whenever SetFilterJson runs, so the next read
        /// of Filter deserialises again.
        /// </summary>
        private Lazy<IFilter> _filterCache;

        /// <inheritdoc />
        public QueryDefinitionFilter()
        {
            // Deferred so that JSON deserialisation can fill FilterJson and DomainSubTypeName
            // before the first read of Filter.
            _filterCache = new Lazy<IFilter>(DeserializeFilterBlob);
        }

        /// <summary>
        /// Copies the id and subtype before SetFilterJson, which also creates the lazy cache that
        /// this constructor does not set up itself.
        /// </summary>
        public QueryDefinitionFilter(QueryDefinition queryDefinition)
        {
            QueryDefinitionId = queryDefinition.Id;
            DomainSubTypeName = queryDefinition.DomainSubTypeName;
            SetFilterJson(queryDefinition.Filter);
        }

        [DatabaseField, JsonProperty]
        public int QueryDefinitionId { get; set; }

        [DatabaseField, JsonProperty, EnumNameField(nameof(DomainSubType))]
        public string DomainSubTypeName { get; set; }

        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        [DatabaseField, JsonProperty]
        public string FilterJson { get; set; }

        [JsonIgnore]
        public IFilter Filter => _filterCache.Value;
        public void SetFilterJson(IFilter value)
        {
            // A non-BlobObject filter throws InvalidCastException on this cast, and a null filter
            // gives null JSON.
            FilterJson = ((BlobObject)value)?.ToDbJson();
            _filterCache = new Lazy<IFilter>(DeserializeFilterBlob);
        }
        private IFilter DeserializeFilterBlob()
        {
            // A subtype other than the two listed, null included, throws
            // ArgumentOutOfRangeException on the first read of Filter. For a listed subtype, null
            // FilterJson gives a null filter.
            return DomainSubTypeName switch
            {
                "RecipeQueryDefinition" => FilterJson?.FromJson<RecipeFilter>(),
                "UsedInRecipeQueryDefinition" => FilterJson?.FromJson<UsedInRecipeFilter>(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
