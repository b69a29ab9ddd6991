/*
 * Holds the settings for post-processing the products of a multiblend run or a blend optimization.
 * These cover which recipes are main, included or orphaned, the validity period and activation
 * type, label generation and sending for main and sub products, price list and batch weight
 * overrides, equations to run automatically, compliance frameworks and tags. It implements
 * IExecutePostProcessingArg, so it can be passed wherever that interface is expected. Most inputs
 * are fixed through the JSON constructor, while several properties stay settable so they can be
 * assigned after construction.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public sealed class ProductPostProcessingArg : CustomFunctionArgument, IExecutePostProcessingArg
    {
        /// <summary>
        /// JsonConstructor makes Newtonsoft.Json deserialize through this constructor, matching
        /// JSON properties to parameters by name. The get-only properties could not be filled any
        /// other way. The last four parameters are optional and default to null or false.
        /// </summary>
        [JsonConstructor]
        public ProductPostProcessingArg(List<RecipeIdWithDefaultConstraintType> recipeIdsWithDefaultConstraintType, List<int> mainRecipeIds, int? formulaDimensionId,
            List<int> orphanedIncludedRecipeIds, bool isBlendOptimization, DateTime? validFrom, DateTime? validTill, string postProcessingProductActivationTypeName,
            MultiLanguageText versionInformation, bool mainGenerateLabels, bool subGenerateLabels, bool sendMainProducts, bool sendSubProducts, double? batchWeightOverride,
            int? ingredientPricelistIdOverride, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, 
            List<ComplianceFramework> activeComplianceFrameworks, bool hasGhsFeature, Dictionary<int, int> productMasterIdWithPriceListId, 
            List<ListTag> linkedTags, SaveAsIngredientSettings mainSaveAsIngredientSettings = null,
            SaveAsIngredientSettings subSaveAsIngredientSettings = null, string reasonForChange = null, bool setValidTillDateForPreviousProductVersions = false)
        {
            RecipeIdsWithDefaultConstraintType = recipeIdsWithDefaultConstraintType;
            MainRecipeIds = mainRecipeIds;
            FormulaDimensionId = formulaDimensionId;
            OrphanedIncludedRecipeIds = orphanedIncludedRecipeIds;
            IsBlendOptimization = isBlendOptimization;
            ValidFrom = validFrom;
            ValidTill = validTill;
            PostProcessingProductActivationTypeName = postProcessingProductActivationTypeName;
            VersionInformation = versionInformation;
            MainGenerateLabels = mainGenerateLabels;
            SubGenerateLabels = subGenerateLabels;
            SendMainProducts = sendMainProducts;
            SendSubProducts = sendSubProducts;
            BatchWeightOverride = batchWeightOverride;
            IngredientPricelistIdOverride = ingredientPricelistIdOverride;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            ActiveComplianceFrameworks = activeComplianceFrameworks;
            HasGhsFeature = hasGhsFeature;
            ProductMasterIdWithPriceListId = productMasterIdWithPriceListId;
            LinkedTags = linkedTags;
            MainSaveAsIngredientSettings = mainSaveAsIngredientSettings;
            SubSaveAsIngredientSettings = subSaveAsIngredientSettings;
            ReasonForChange = reasonForChange;
            SetValidTillDateForPreviousProductVersions = setValidTillDateForPreviousProductVersions;
            // The set is created only when the flag is true. Otherwise
            // ProductMasterIdsToSetValidTillDateForPreviousProductFor stays null, and adding to it
            // would throw a null reference unless it is assigned first.
            if (SetValidTillDateForPreviousProductVersions)
            {
                ProductMasterIdsToSetValidTillDateForPreviousProductFor = new HashSet<int>();
            }
        }

        public List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; }
        public List<int> MainRecipeIds { get; }
        public int? FormulaDimensionId { get; }
        public List<int> OrphanedIncludedRecipeIds { get; }
        public bool IsBlendOptimization { get; }
        public DateTime? ValidFrom { get; }
        public DateTime? ValidTill { get; }
        public string PostProcessingProductActivationTypeName { get; }
        /// <summary>
        /// Settable, unlike most of the constructor inputs around it, so it can be replaced after
        /// construction.
        /// </summary>
        public MultiLanguageText VersionInformation { get; set; }
        public double? BatchWeightOverride { get; }
        public int? IngredientPricelistIdOverride { get; }
        public bool AutomaticRunEvaluationEquation { get; }
        public bool AutomaticRunFinancialEquation { get; }
        public bool MainGenerateLabels { get; }
        public bool SubGenerateLabels { get; }
        public bool SendMainProducts { get; }
        public bool SendSubProducts { get; }
        public bool SetValidTillDateForPreviousProductVersions { get; }
        /// <summary>
        /// Starts as an empty set or as null, depending on
        /// SetValidTillDateForPreviousProductVersions at construction. Being a set, it holds each
        /// product master id at most once.
        /// </summary>
        public HashSet<int> ProductMasterIdsToSetValidTillDateForPreviousProductFor { get; set; }
        public SaveAsIngredientSettings MainSaveAsIngredientSettings { get; set; }
        public SaveAsIngredientSettings SubSaveAsIngredientSettings { get; set; }
        /// <summary>
        /// The constructor does not set this, so it starts null and has to be assigned after
        /// construction.
        /// </summary>
        public List<RecipeMultiblendMergeFormulaDataIntoRecipeArg> MergeFormulaDataIntoRecipeArgs { get; set; }
        public List<ComplianceFramework> ActiveComplianceFrameworks { get; set; }
        public bool HasGhsFeature { get; set; }
        /// <summary>
        /// Maps each int key to a single int price list id, so a key can have at most one price
        /// list.
        /// </summary>
        public Dictionary<int, int> ProductMasterIdWithPriceListId { get; set; }
        public List<ListTag> LinkedTags { get; set; }
        public string ReasonForChange { get; set; }
    }
}
