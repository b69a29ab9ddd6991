/*
 * Carries the settings for substituting materials in products and then post-processing them: the
 * products to change, the materials to replace, recipe update and target-value switches,
 * constraint types, activation and equation options, labels, sending, compliance frameworks, price
 * list map, tags and a nested recursive update argument. The constructor derives MainRecipeIds
 * from the products and creates the valid-till set only when its flag is true. Like the refresh
 * argument, it answers the IExecutePostProcessingArg sub-product, validity, batch-weight,
 * pricelist override and orphaned recipe members with fixed null or false values.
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
    public sealed class ExecuteSubstituteProductsPostProcessingArg : CustomFunctionArgument, IExecutePostProcessingArg
    {
        /// <summary>
        /// Leaves every member at its default, so MainRecipeIds and the valid-till set stay null.
        /// </summary>
        public ExecuteSubstituteProductsPostProcessingArg()     {    }
        public ExecuteSubstituteProductsPostProcessingArg(List<ProductLinkedToRecipe> productsToSubstitute,
                                                          List<BatchProcessingProductSubstitutionMaterialToReplace> materialsToReplace,
                                                          bool useTargetValuesFromRecipe,
                                                          bool updateRecipes,
                                                          List<RecipeIdWithDefaultConstraintType> recipeIdsWithDefaultConstraintType,
                                                          string postProcessingProductActivationTypeName,
                                                          bool automaticRunEvaluationEquation,
                                                          bool automaticRunFinancialEquation,
                                                          bool sendMainProducts,
                                                          bool mainGenerateLabels,
                                                          string reasonForChange,
                                                          List<ComplianceFramework> activeComplianceFrameworks,
                                                          bool hasGhsFeature,
                                                          Dictionary<int, int> productMasterIdWithPriceListId,
                                                          List<ListTag> linkedTags,
                                                          bool recursiveUpdate,
                                                          ExecuteProductRecursiveUpdateArg recursiveUpdateArg,
                                                          int? postProcessingConfigurationId,
                                                          bool setValidTillDateForPreviousProductVersions)
        {
            ProductsToSubstitute = productsToSubstitute;
            MaterialsToReplace = materialsToReplace;
            UseTargetValuesFromRecipe = useTargetValuesFromRecipe;
            UpdateRecipes = updateRecipes;
            RecipeIdsWithDefaultConstraintType = recipeIdsWithDefaultConstraintType;
            PostProcessingProductActivationTypeName = postProcessingProductActivationTypeName;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            SendMainProducts = sendMainProducts;
            MainGenerateLabels = mainGenerateLabels;
            // Takes each product's recipe id in order and keeps duplicates, so products with
            // recipe ids 3, 3 and 8 give [3, 3, 8]. A null productsToSubstitute makes Select throw
            // ArgumentNullException.
            MainRecipeIds = productsToSubstitute.Select(x => x.RecipeId).ToList();
            ReasonForChange = reasonForChange;
            ActiveComplianceFrameworks = activeComplianceFrameworks;
            HasGhsFeature = hasGhsFeature;
            // Stored exactly as passed with no empty-dictionary fallback, so it can be null here,
            // unlike in ExecuteRefreshProductsPostProcessingArg.
            ProductMasterIdWithPriceListId = productMasterIdWithPriceListId;
            LinkedTags = linkedTags;
            RecursiveUpdate = recursiveUpdate;
            // The nested argument is kept whatever RecursiveUpdate says; the constructor does not
            // check that it is non-null when the flag is true.
            RecursiveUpdateArg = recursiveUpdateArg;
            PostProcessingConfigurationId = postProcessingConfigurationId;
            SetValidTillDateForPreviousProductVersions = setValidTillDateForPreviousProductVersions;
            // The set is created only when the flag is true; otherwise
            // ProductMasterIdsToSetValidTillDateForPreviousProductFor stays null.
            if (SetValidTillDateForPreviousProductVersions)
                ProductMasterIdsToSetValidTillDateForPreviousProductFor = new HashSet<int>();

        }
        public List<ProductLinkedToRecipe> ProductsToSubstitute { get; set; }
        public List<BatchProcessingProductSubstitutionMaterialToReplace> MaterialsToReplace { get; set; }
        public bool UseTargetValuesFromRecipe { get; set; }
        public bool UpdateRecipes { get; set; }
        public List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; set; }
        public string PostProcessingProductActivationTypeName { get; set; }
        public bool AutomaticRunEvaluationEquation { get; set; }
        public bool AutomaticRunFinancialEquation { get; set; }
        public bool MainGenerateLabels { get; set; }
        public bool SendMainProducts { get; set; }
        public List<int> MainRecipeIds { get; set; }
        public string ReasonForChange { get; set; }

        public List<ComplianceFramework> ActiveComplianceFrameworks { get; set; }
        public bool HasGhsFeature { get; set; }
        /// <summary>
        /// This property name is plural, while the refresh argument uses the singular
        /// SetValidTillDateForPreviousProductVersion.
        /// </summary>
        public bool SetValidTillDateForPreviousProductVersions { get; set; }
        public HashSet<int> ProductMasterIdsToSetValidTillDateForPreviousProductFor { get; set; }
        public Dictionary<int,int> ProductMasterIdWithPriceListId { get; set; }
        /// <summary>
        /// These two settings and VersionInformation further down are public constant nulls,
        /// visible without casting to the interface.
        /// </summary>
        public SaveAsIngredientSettings MainSaveAsIngredientSettings => null;
        public SaveAsIngredientSettings SubSaveAsIngredientSettings => null;
        public List<ListTag> LinkedTags { get; set; }
        public bool RecursiveUpdate { get; set; }
        /// <summary>
        /// Holds a reference to a separate ExecuteProductRecursiveUpdateArg rather than a copy, so
        /// changes made to that object elsewhere show up here.
        /// </summary>
        public ExecuteProductRecursiveUpdateArg RecursiveUpdateArg { get; set; }
        public int? PostProcessingConfigurationId { get; set; }
        DateTime? IExecutePostProcessingArg.ValidFrom => null;
        DateTime? IExecutePostProcessingArg.ValidTill => null;
        bool IExecutePostProcessingArg.SubGenerateLabels => false;
        bool IExecutePostProcessingArg.SendSubProducts => false;
        /// <summary>
        /// Always null here, whereas the refresh argument exposes a settable
        /// IngredientPricelistIdOverride, so a pricelist override cannot be passed through this
        /// type.
        /// </summary>
        int? IExecutePostProcessingArg.IngredientPricelistIdOverride => null;
        double? IExecutePostProcessingArg.BatchWeightOverride => null;
        List<int> IExecutePostProcessingArg.OrphanedIncludedRecipeIds => null;
        public Norrorel.Framework.Blobs.MultiLanguageText VersionInformation => null;
    }
}
