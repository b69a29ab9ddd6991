/*
 * Collects the distinct entities that a stored filter refers to. The filter JSON is deserialized
 * into the concrete filter class selected by the query definition type name. The entity-reference
 * clauses are flattened from every nesting level of its filter group. Each referenced id is then
 * added once per pair of id and domain type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Workflow;
using Newtonsoft.Json;

namespace Bestmix.Domain.Helpers
{
    public static class FilterReferenceHelper
    {
        /// <summary>
        /// A null filterJson yields an empty collection, not null.
        /// </summary>
        public static NorrorelObservableCollection<UsedEntity> GetUsedEntities(string filterJson, string domainTypeName)
        {
            var usedEntities = new NorrorelObservableCollection<UsedEntity>();

            if (filterJson != null)
            {
                var filterGroup = DeserializeFilterJson(filterJson, domainTypeName)
                    .FilterGroup;

                // Covers clauses at all nesting depths, with top-level clauses first, so
                // references inside nested groups are also reported.
                var referenceFilters = filterGroup.GetFlattenedListOfAllEntityReferenceFilterClauses();

                foreach (var filterClause in referenceFilters)
                {
                    AddUsedEntities(filterClause.GetEntityIds(), filterClause.GetDomainTypeName(), usedEntities);
                }
            }

            return usedEntities;
        }

        public static IFilter DeserializeFilterJson(string filterJson, string domainTypeName)
        {
            // The type name must match one of these strings exactly, because the switch compares
            // case-sensitively. A null name returns null, and a null filterJson returns null
            // through the null-conditional call.
            switch (domainTypeName)
            {
                case null:
                    return null;
                case "IngredientQueryDefinition":
                    return filterJson?.FromJson<IngredientFilter>();
                case "RecipeQueryDefinition":
                    return filterJson?.FromJson<RecipeFilter>();
                case "UsedInRecipeQueryDefinition":
                    return filterJson?.FromJson<UsedInRecipeFilter>();
                case "ProductQueryDefinition":
                    return filterJson?.FromJson<ProductFilter>();
                case "FormulaPushPullFrameworkQueryDefinition":
                    return filterJson?.FromJson<FormulaPushPullFrameworkFilter>();
                case "IngredientPushPullFrameworkQueryDefinition":
                    return filterJson?.FromJson<IngredientPushPullFrameworkFilter>();
                case "ComplianceFrameworkQueryDefinition":
                    return filterJson?.FromJson<ComplianceFrameworkFilter>();
                case "RationQueryDefinition":
                    return filterJson?.FromJson<RationFilter>();
                case "RecipeWorkflowQueryDefintion":
                    return filterJson?.FromJson<RecipeWorkflowFilter>();
                default:
                    // An unrecognised type name throws rather than returning null.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Uniqueness is on the pair of id and domain type name. After (5, Ingredient), a later (5,
        /// Ingredient) is skipped, but (5, Recipe) is still added. The check scans the whole
        /// collection, so each insert costs time proportional to its size.
        /// </summary>
        static void AddUsedEntities(
            int id,
            string domainTypeName,
            NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            if (!usedEntities.Any(x => x.Id == id && x.DomainTypeName == domainTypeName))
            {
                usedEntities.Add(new UsedEntity { Id = id, DomainTypeName = domainTypeName });
            }
        }

        static void AddUsedEntities(
            IEnumerable<int> ids,
            string domainTypeName,
            NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            // Ids are added in enumeration order, so the first occurrence of each pair determines
            // its position in the result.
            foreach (var id in ids)
            {
                AddUsedEntities(id, domainTypeName, usedEntities);
            }
        }
    }
}
