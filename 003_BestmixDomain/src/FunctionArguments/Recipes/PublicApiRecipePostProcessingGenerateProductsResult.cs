/*
 * Holds data gathered for recipe post-processing: active compliance frameworks, compendium rules
 * with conditions, product masters and templates by id, ingredient pricelist data and ids of
 * recipes to classify.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    public class PublicApiRecipePostProcessingGenerateProductsResult : CustomFunctionArgument
    {
        /// <summary>
        /// As an expression-bodied property, Empty builds a fresh instance with fresh empty
        /// collections on every access, so filling one returned object never changes what the next
        /// caller gets.
        /// </summary>
        public static PublicApiRecipePostProcessingGenerateProductsResult Empty =>
            new PublicApiRecipePostProcessingGenerateProductsResult
            {
                ActiveComplianceFrameworks = new List<ComplianceFramework>(),
                CompendiumRulesWithConditions = new List<CompendiumRule>(),
                ProductMasterById = new Dictionary<int, ProductMaster>(),
                ProductMasterTemplateById = new Dictionary<int, ProductMasterTemplate>(),
                IngredientPricelistData = new BatchPostProcessingIngredientPricelistData(),
                RecipeIdsToClassify = new HashSet<int>()
            };

        public List<ComplianceFramework> ActiveComplianceFrameworks { get; set; }

        public List<CompendiumRule> CompendiumRulesWithConditions { get; set; }

        public Dictionary<int, ProductMaster> ProductMasterById { get; set; }

        public Dictionary<int, ProductMasterTemplate> ProductMasterTemplateById { get; set; }

        public BatchPostProcessingIngredientPricelistData IngredientPricelistData { get; set; }

        public HashSet<int> RecipeIdsToClassify { get; set; }
    }
}
