/*
 * Describes a filter clause for materials used in recipe compositions. It holds a material type,
 * an optional material id and a constraint given by its name, type, operator and numeric value.
 * Each of these is persisted and serialized. The query type is stored only as a name string and is
 * read and written through an enum-style wrapper. The chosen material ids live in the inherited
 * MaterialIds list, and they are reported only when the query type name is "EntityIds".
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe
{
    public class RecipeCompositionConstraintFilter : MultiSelectMaterialReferenceFilterClause, IRecipeCompositionFilterClause
    {

        [DatabaseField, JsonProperty]
        public string MaterialTypeName { get; set; }
        [DatabaseField, JsonProperty]
        public int? MaterialId { get; set; }
        [DatabaseField, JsonProperty]
        public string ConstraintName { get; set; }
        [DatabaseField, JsonProperty]
        public string ConstraintTypeName { get; set; }
        [DatabaseField, JsonProperty]
        public string ConstraintOperatorName { get; set; }
        [DatabaseField, JsonProperty]
        public double Value { get; set; }
        [DatabaseField, JsonProperty]
        public string RecipeCompositionQueryTypeName { get; set; }
        /// <summary>
        /// The getter looks the enum up by name on every read. The setter stores only value.Name,
        /// so RecipeCompositionQueryTypeName remains the single persisted state.
        /// </summary>
        [JsonIgnore]
        public EntitiesSelectedQueryType QueryType
        {
            get
            {
                return EntitiesSelectedQueryType.GetByName(RecipeCompositionQueryTypeName);
            }
            set
            {
                RecipeCompositionQueryTypeName = value.Name;
            }
        }
        [DatabaseField, JsonProperty]
        public int? QueryDefinitionId { get; set; }

        /// <summary>
        /// The domain type is not fixed for this clause: it comes from whatever MaterialTypeName
        /// holds.
        /// </summary>
        public override string GetDomainTypeName()
        {
            return MaterialTypeName;
        }

        /// <summary>
        /// Stores the given list reference itself as MaterialIds, so later changes to the caller's
        /// list show up here.
        /// </summary>
        public void SetEntityIds(List<int> ids)
        {
            MaterialIds = ids;
        }

        public override IEnumerable<int> GetEntityIds()
        {
            // For any other query type name, including null, an empty list is returned even when
            // MaterialIds holds ids.
            if (RecipeCompositionQueryTypeName != "EntityIds")
                return new List<int>();

            return MaterialIds;
        }
    }
}
