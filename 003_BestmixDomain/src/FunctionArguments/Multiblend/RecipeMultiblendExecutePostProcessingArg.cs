/*
 * Carries every input a multiblend post-processing run needs in one serializable argument object,
 * reachable through two interfaces. The JSON constructor fills twenty-four properties from its
 * parameters. Five more, from the merge arguments to the compendium rules, have no parameter: they
 * stay null until a caller assigns them, or until Newtonsoft.Json fills them from matching keys
 * after construction. The class holds no logic, checks nothing and stores every reference as
 * given.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    /// <summary>
    /// Sealed, and implementing both interfaces, so the same instance can be passed wherever either
    /// interface is expected.
    /// </summary>
    public sealed class RecipeMultiblendExecutePostProcessingArg : CustomFunctionArgument, IMultiblendExecutePostProcessingArg, IPostProcessingGetFormulaRelatedDataForBatchArg
    {
        /// <summary>
        /// Newtonsoft.Json builds the object through this constructor, matching JSON keys to
        /// parameter names. Renaming a parameter without its property would leave a get-only
        /// property at the parameter's default. If the last four parameters are omitted, both
        /// save-as-ingredient settings and the reason are null and
        /// SetValidTillDateForPreviousProductVersion is false.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendExecutePostProcessingArg(
            List<RecipeIdWithDefaultConstraintType> recipeIdsWithDefaultConstraintType,
            List<int> mainRecipeIds,
            int? formulaDimensionId,
            List<int> orphanedIncludedRecipeIds,
            Dictionary<int, int> mainRecipeIdByOrphanedIncludedRecipeId,
            DateTime? validFrom,
            DateTime? validTill,
            string postProcessingProductActivationTypeName,
            MultiLanguageText versionInformation,
            bool mainGenerateLabels,
            bool subGenerateLabels,
            bool sendMainProducts,
            bool sendSubProducts,
            double? batchWeightOverride,
            int? ingredientPricelistIdOverride,
            bool automaticRunEvaluationEquation,
            bool automaticRunFinancialEquation,
            bool hasGhsFeature,
            Dictionary<int, int> productMasterIdWithPriceListId,
            List<ListTag> linkedTags,
            SaveAsIngredientSettings mainSaveAsIngredientSettings = null,
            SaveAsIngredientSettings subSaveAsIngredientSettings = null,
            string reasonForChange = null,
            bool setValidTillDateForPreviousProductVersion = false)
        {
            // No argument is null-checked or copied. Lists and dictionaries are kept by reference,
            // so later changes the caller makes to them show through this object.
            RecipeIdsWithDefaultConstraintType = recipeIdsWithDefaultConstraintType;
            MainRecipeIds = mainRecipeIds;
            FormulaDimensionId = formulaDimensionId;
            OrphanedIncludedRecipeIds = orphanedIncludedRecipeIds;
            MainRecipeIdByOrphanedIncludedRecipeId = mainRecipeIdByOrphanedIncludedRecipeId;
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
            HasGhsFeature = hasGhsFeature;
            ProductMasterIdWithPriceListId = productMasterIdWithPriceListId;
            LinkedTags = linkedTags;
            MainSaveAsIngredientSettings = mainSaveAsIngredientSettings;
            SubSaveAsIngredientSettings = subSaveAsIngredientSettings;
            ReasonForChange = reasonForChange;
            SetValidTillDateForPreviousProductVersion = setValidTillDateForPreviousProductVersion;
        }

        /// <summary>
        /// From here down to PostProcessingProductActivationTypeName the properties are get-only
        /// and fixed at construction.
        /// </summary>
        public List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; }
        public List<int> MainRecipeIds { get; }
        public int? FormulaDimensionId { get; }
        public List<int> OrphanedIncludedRecipeIds { get; }
        public Dictionary<int, int> MainRecipeIdByOrphanedIncludedRecipeId { get; }
        public DateTime? ValidFrom { get; }
        public DateTime? ValidTill { get; }
        public string PostProcessingProductActivationTypeName { get; }
        /// <summary>
        /// Unlike its neighbours it has a setter, so the version text can be replaced after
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
        public SaveAsIngredientSettings MainSaveAsIngredientSettings { get; set; }
        public SaveAsIngredientSettings SubSaveAsIngredientSettings { get; set; }
        public List<ListTag> LinkedTags { get; set; }
        public bool HasGhsFeature { get; set; }
        public Dictionary<int, int> ProductMasterIdWithPriceListId { get; set; }
        public string ReasonForChange { get; set; }
        /// <summary>
        /// This and the next four properties have no constructor parameter, so each is null right
        /// after construction until assigned.
        /// </summary>
        public List<RecipeMultiblendMergeFormulaDataIntoRecipeArg> MergeFormulaDataIntoRecipeArgs { get; set; }
        public Dictionary<int, MaterialTreeDTO> MaterialTreeDTOByMainRecipeId { get; set; }
        public List<ComplianceFramework> ActiveComplianceFrameworks { get; set; }
        public List<ApprovalRole> ApprovalRoles { get; set; }
        public List<CompendiumRule> CompendiumRulesWithConditions { get; set; }
        /// <summary>
        /// False unless the optional constructor parameter is given; the setter can change it
        /// later.
        /// </summary>
        public bool SetValidTillDateForPreviousProductVersion { get; set; }
    }
}
