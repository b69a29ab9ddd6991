/*
 * Carries the settings for post-processing products after a refresh: the products linked to
 * recipes, default constraint types, activation type, equation switches, label and send flags,
 * compliance frameworks, price list map and tags. The constructor derives MainRecipeIds from the
 * linked products, replaces a null price list map with an empty one, and creates the valid-till
 * set only when it is requested. Through IExecutePostProcessingArg it reports fixed null or false
 * values for the sub-product, validity-date, batch-weight, orphaned recipe and save-as-ingredient
 * members, so a consumer of the interface gets only main-product settings from this argument.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Dtos.BatchProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public sealed class ExecuteRefreshProductsPostProcessingArg : CustomFunctionArgument, IExecutePostProcessingArg
    {
        /// <summary>
        /// Leaves every member at its default, so MainRecipeIds and ProductMasterIdWithPriceListId
        /// are null here rather than derived or empty.
        /// </summary>
        public ExecuteRefreshProductsPostProcessingArg()    {   }
        
        public ExecuteRefreshProductsPostProcessingArg(List<ProductLinkedToRecipe> productsLinkedToRecipes,
                                                       List<RecipeIdWithDefaultConstraintType> recipeIdsWithDefaultConstraintType,
                                                       bool useTargetValuesFromRecipe,
                                                       string postProcessingProductActivationTypeName,
                                                       bool automaticRunEvaluationEquation,
                                                       bool automaticRunFinancialEquation,
                                                       int? ingredientPricelistIdOverride,
                                                       bool sendMainProducts,
                                                       bool mainGenerateLabels,
                                                       List<ComplianceFramework> activeComplianceFrameworks,
                                                       bool hasGhsFeature,
                                                       Dictionary<int, int> productMasterIdWithPriceListId,
                                                       List<ListTag> linkedTags,
                                                       string reasonForChange = null,
                                                       bool setValidTillDateForPreviousProductVersion = false)
        {
            ProductsLinkedToRecipes = productsLinkedToRecipes;
            RecipeIdsWithDefaultConstraintType = recipeIdsWithDefaultConstraintType;
            UseTargetValuesFromRecipe = useTargetValuesFromRecipe;
            PostProcessingProductActivationTypeName = postProcessingProductActivationTypeName;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            IngredientPricelistIdOverride = ingredientPricelistIdOverride;
            SendMainProducts = sendMainProducts;
            MainGenerateLabels = mainGenerateLabels;
            // Projects each linked product to its recipe id in list order and keeps duplicates, so
            // products with recipe ids 5, 9 and 5 give [5, 9, 5]. A null productsLinkedToRecipes
            // makes Select throw ArgumentNullException.
            MainRecipeIds = productsLinkedToRecipes.Select(x => x.RecipeId).ToList();
            ActiveComplianceFrameworks = activeComplianceFrameworks;
            HasGhsFeature = hasGhsFeature;
            // A null map becomes an empty dictionary, so ProductMasterIdWithPriceListId is never
            // null after this constructor.
            ProductMasterIdWithPriceListId = productMasterIdWithPriceListId ?? new Dictionary<int, int>();
            LinkedTags = linkedTags;
            ReasonForChange = reasonForChange;
            SetValidTillDateForPreviousProductVersion = setValidTillDateForPreviousProductVersion;
            // The set exists only when the flag is true; with the flag false it stays null, so
            // readers must check the flag or null first.
            if (SetValidTillDateForPreviousProductVersion)
                ProductMasterIdsToSetValidTillDateForPreviousProductFor = new HashSet<int>();
        }

        public List<ProductLinkedToRecipe> ProductsLinkedToRecipes { get; set; }
        public List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; set; }
        public bool UseTargetValuesFromRecipe { get; set; }
        public string PostProcessingProductActivationTypeName { get; set; }
        public bool AutomaticRunEvaluationEquation { get; set; }
        public bool AutomaticRunFinancialEquation { get; set; }
        public int? IngredientPricelistIdOverride { get; set; }
        public bool MainGenerateLabels { get; set; }
        public bool SendMainProducts { get; set; }
        public bool SetValidTillDateForPreviousProductVersion { get; set; }
        public HashSet<int> ProductMasterIdsToSetValidTillDateForPreviousProductFor { get; set; }
        public List<int> MainRecipeIds { get; set; }
        public List<ComplianceFramework> ActiveComplianceFrameworks { get; set; }
        public bool HasGhsFeature { get; set; }
        public Dictionary<int, int> ProductMasterIdWithPriceListId { get; set; }
        public List<ListTag> LinkedTags { get; set; }

        /// <summary>
        /// These members return constant values: no save-as-ingredient settings, no validity dates,
        /// no sub-product labels or sending, no batch weight override, no orphaned recipe ids and
        /// no version information.
        /// </summary>
        public SaveAsIngredientSettings MainSaveAsIngredientSettings => null;
        public SaveAsIngredientSettings SubSaveAsIngredientSettings => null;
        /// <summary>
        /// Explicit interface implementations, reachable only through an IExecutePostProcessingArg
        /// reference and not on the class itself.
        /// </summary>
        DateTime? IExecutePostProcessingArg.ValidFrom => null;
        DateTime? IExecutePostProcessingArg.ValidTill => null;
        bool IExecutePostProcessingArg.SubGenerateLabels => false;
        bool IExecutePostProcessingArg.SendSubProducts => false;
        double? IExecutePostProcessingArg.BatchWeightOverride => null;
        List<int> IExecutePostProcessingArg.OrphanedIncludedRecipeIds => null;
        public Norrorel.Framework.Blobs.MultiLanguageText VersionInformation => null;
        /// <summary>
        /// Defaults to null when the optional constructor parameter is omitted.
        /// </summary>
        public string ReasonForChange { get; set; }
    }
}
