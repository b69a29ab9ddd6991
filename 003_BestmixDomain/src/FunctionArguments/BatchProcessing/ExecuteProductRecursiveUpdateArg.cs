/*
 * Bundles every option for a recursive product update: the starting ingredient ids, which price
 * and analysis recalculations to run, pricelist ids, save type names, post-processing and equation
 * switches, default constraint-type key names and linked tags. Callers use the full constructor,
 * one of two presets that each switch on a single recalculation, or the empty constructor followed
 * by setters. No constructor checks combinations, so a flag may be true while the matching
 * pricelist id or type name is null.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteProductRecursiveUpdateArg : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves every flag false and every reference and nullable id null, for callers that set
        /// properties one by one.
        /// </summary>
        public ExecuteProductRecursiveUpdateArg()    {   }

        /// <summary>
        /// Copies each parameter to the property of the same name; SelectedProductIds has no
        /// parameter here and stays null unless set later.
        /// </summary>
        public ExecuteProductRecursiveUpdateArg(List<int> selectedIngredientIds,
                                                bool recalculatePrices,
                                                bool recalculateRecipePrices,
                                                bool recalculateIngredientPrices,
                                                int? recipePricelistId,
                                                int? ingredientPricelistId,
                                                string saveIngredientPriceTypeName,
                                                bool recalculateAnalysis,
                                                string saveIngredientAnalysisTypeName,
                                                bool refreshProductsAndSetSources,
                                                int? postProcessingConfigurationId,
                                                bool automaticRunEvaluationEquation,
                                                bool automaticRunFinancialEquation,
                                                string rationDefaultConstraintTypeConcentrateKeyName,
                                                string recipeAbsoluteDefaultConstraintTypeKeyName,
                                                string rationDefaultConstraintTypeKeyName,
                                                string recipePercentualDefaultConstraintTypeKeyName,
                                                string rationPercentualDefaultConstraintTypeKeyName,
                                                int? productPriceListId,
                                                List<ListTag> linkedTags)
        {
            SelectedIngredientIds = selectedIngredientIds;
            RecalculatePrices = recalculatePrices;
            RecalculateRecipePrices = recalculateRecipePrices;
            RecalculateIngredientPrices = recalculateIngredientPrices;
            RecipePricelistId = recipePricelistId;
            IngredientPricelistId = ingredientPricelistId;
            SaveIngredientPriceTypeName = saveIngredientPriceTypeName;
            RecalculateAnalysis = recalculateAnalysis;
            SaveIngredientAnalysisTypeName = saveIngredientAnalysisTypeName;
            RefreshProductsAndSetSources = refreshProductsAndSetSources;
            PostProcessingConfigurationId = postProcessingConfigurationId;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            RationDefaultConstraintTypeConcentrateKeyName = rationDefaultConstraintTypeConcentrateKeyName;
            RecipeAbsoluteDefaultConstraintTypeKeyName = recipeAbsoluteDefaultConstraintTypeKeyName;
            RationDefaultConstraintTypeKeyName = rationDefaultConstraintTypeKeyName;
            RecipePercentualDefaultConstraintTypeKeyName = recipePercentualDefaultConstraintTypeKeyName;
            RationPercentualDefaultConstraintTypeKeyName = rationPercentualDefaultConstraintTypeKeyName;
            ProductPriceListId = productPriceListId;
            LinkedTags = linkedTags;
        }

        /// <summary>
        /// Preset for an analysis-only update. RefreshProductsAndSetSources is set to false
        /// explicitly, even though false is already the default. RecalculateAnalysis is turned on
        /// and the save type name is supplied.
        /// </summary>
        public ExecuteProductRecursiveUpdateArg(string saveIngredientAnalysisTypeName)
        {
            RecalculateAnalysis = true;
            SaveIngredientAnalysisTypeName = saveIngredientAnalysisTypeName;
            RefreshProductsAndSetSources = false;
        }
        /// <summary>
        /// Preset for an ingredient-price-only update: only RecalculateIngredientPrices is turned
        /// on, while RecalculatePrices, RecalculateRecipePrices and RecalculateAnalysis stay false.
        /// The non-nullable pricelist id is widened to int?, so IngredientPricelistId is never null
        /// after this overload.
        /// </summary>
        public ExecuteProductRecursiveUpdateArg(string saveIngredientPriceTypeName, int ingredientPricelistId)
        {
            RecalculateIngredientPrices = true;
            SaveIngredientPriceTypeName = saveIngredientPriceTypeName;
            IngredientPricelistId = ingredientPricelistId;
        }

        public List<int> SelectedIngredientIds { get; set; }
        /// <summary>
        /// No constructor sets this; it is filled only through its setter.
        /// </summary>
        public List<int> SelectedProductIds { get; set; }
        /// <summary>
        /// RecalculatePrices, RecalculateRecipePrices and RecalculateIngredientPrices are separate
        /// flags; of the presets, only the price one sets any of them, and it sets only
        /// RecalculateIngredientPrices.
        /// </summary>
        public bool RecalculatePrices { get; set; }
        public bool RecalculateRecipePrices { get; set; }
        public bool RecalculateIngredientPrices { get; set; }
        public int? RecipePricelistId { get; set; }
        public int? IngredientPricelistId { get; set; }
        public string SaveIngredientPriceTypeName { get; set; }
        public bool RecalculateAnalysis { get; set; }
        public string SaveIngredientAnalysisTypeName { get; set; }
        public bool RefreshProductsAndSetSources { get; set; }
        /// <summary>
        /// Only the full constructor sets this; otherwise it is null.
        /// </summary>
        public int? PostProcessingConfigurationId { get; set; }
        public bool AutomaticRunEvaluationEquation { get; set; }
        public bool AutomaticRunFinancialEquation { get; set; }
        /// <summary>
        /// These five key-name strings pass through untouched; only the full constructor sets them,
        /// and the presets leave them null.
        /// </summary>
        public string RationDefaultConstraintTypeConcentrateKeyName { get; set; }
        public string RecipeAbsoluteDefaultConstraintTypeKeyName { get; set; }
        public string RationDefaultConstraintTypeKeyName { get; set; }
        public string RecipePercentualDefaultConstraintTypeKeyName { get; set; }
        public string RationPercentualDefaultConstraintTypeKeyName { get; set; }
        public int? ProductPriceListId { get; set; }
        /// <summary>
        /// Stored by reference from the full constructor, so later changes to the caller's list are
        /// visible here.
        /// </summary>
        public List<ListTag> LinkedTags { get; set; }
    }
}
