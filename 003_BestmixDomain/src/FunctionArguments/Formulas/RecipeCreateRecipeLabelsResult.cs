/*
 * Returns the outcome of recipe label creation in one of two shapes. The first shape holds labels,
 * product compliance records and valid products. The second holds classify errors, compendium rule
 * log data and composition loop errors. HasErrors combines the four error-related lists into one
 * flag. The parameterless constructor leaves everything but RecipeLabels null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeCreateRecipeLabelsResult : CustomFunctionArgument
    {
        public RecipeCreateRecipeLabelsResult()
        {
        }

        public RecipeCreateRecipeLabelsResult(
            List<RecipeLabel> recipeLabels,
            List<ProductComplianceRecord> allProductComplianceErrors,
            OverwritableCollection<Product> validProducts)
        {
            RecipeLabels = recipeLabels;
            AllProductComplianceErrors = allProductComplianceErrors;
            ValidProducts = validProducts;
        }

        /// <summary>
        /// In this shape RecipeLabels keeps its initializer's empty list, while
        /// AllProductComplianceErrors and ValidProducts stay null.
        /// </summary>
        public RecipeCreateRecipeLabelsResult(
            List<DomainKeyWithClassifyErrors> allClassifyErrors,
            List<EntityCreationLoggingKeyData> compendiumRuleLogData,
            List<RecursiveLoopErrorInfo> consolidatedCompositionErrors)
        {
            AllClassifyErrors = allClassifyErrors;
            CompendiumRuleLogData = compendiumRuleLogData;
            ConsolidatedCompositionErrors = consolidatedCompositionErrors;
        }

        /// <summary>
        /// One instance shared by every caller, with empty labels, compliance records and products.
        /// Its lists can still be modified through the public properties, and any such change would
        /// be seen by every user of Empty.
        /// </summary>
        public static readonly RecipeCreateRecipeLabelsResult Empty = new RecipeCreateRecipeLabelsResult(
            new List<RecipeLabel>(),
            new List<ProductComplianceRecord>(),
            new OverwritableCollection<Product>());

        public List<RecipeLabel> RecipeLabels { get; set; } = new List<RecipeLabel>();
        public List<DomainKeyWithClassifyErrors> AllClassifyErrors { get; set; }
        public List<ProductComplianceRecord> AllProductComplianceErrors { get; set; }
        public List<EntityCreationLoggingKeyData> CompendiumRuleLogData { get; set; }
        public List<RecursiveLoopErrorInfo> ConsolidatedCompositionErrors { get; set; }
        public OverwritableCollection<Product> ValidProducts { get; set; }

        /// <summary>
        /// Computed, so System.Text.Json leaves it out of serialization. It is true when any of the
        /// four lists passes IsNotNullOrEmpty. For Empty, the classify, log and composition lists
        /// are null and the compliance list is empty.
        /// </summary>
        [JsonIgnore]
        public bool HasErrors
        {
            get =>
                AllClassifyErrors.IsNotNullOrEmpty() ||
                AllProductComplianceErrors.IsNotNullOrEmpty() ||
                CompendiumRuleLogData.IsNotNullOrEmpty() ||
                ConsolidatedCompositionErrors.IsNotNullOrEmpty();
        }
    }
}
