/*
 * Carries the input for generating a batch of products. GenerateProductsArg holds settings for the
 * whole batch plus a list of GenerateProductArg, each naming a formula, recipe and product master
 * and saying whether to save the product and generate a report. The two constructors that take
 * arguments set the recipe and product post-processing flags as opposites, but derive them from
 * different parameters.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
    public class GenerateProductsArg
    {
        /// <summary>
        /// Every flag stays false and every reference null, so IsRecipePostProcessing and
        /// IsProductPostProcessing are both false until a caller sets them.
        /// </summary>
        public GenerateProductsArg() { }

        /// <summary>
        /// IsProductPostProcessing is derived as the opposite of isRecipePostProcessing, and the
        /// multiblend settings (validity dates and batch weight override) are cleared. For example,
        /// isRecipePostProcessing false gives product post-processing with no validity range.
        /// </summary>
        public GenerateProductsArg(List<GenerateProductArg> generateProductArgs,
            bool isRecipePostProcessing, string defaultConstraintTypeName = null, bool calculateAnalysisOnEndProduct = false, int? ingredientPricelistIdOverride = null, MultiLanguageText versionInformation = null, bool isMultipleSitesPostProcessing = false, bool isCreateRecipeLabels = false)
        {
            GenerateProductArgs = generateProductArgs;
            DefaultConstraintTypeName = defaultConstraintTypeName;
            CalculateAnalysisOnEndProduct = calculateAnalysisOnEndProduct;
            IsRecipePostProcessing = isRecipePostProcessing;
            IsProductPostProcessing = !isRecipePostProcessing;
            IsMultipleSitesPostProcessing = isMultipleSitesPostProcessing;
            IsMultiblend = false;
            ValidFrom = null;
            ValidTill = null;
            BatchWeightOverride = null;
            IngredientPricelistIdOverride = ingredientPricelistIdOverride;
            VersionInformation = versionInformation;
            IsCreateRecipeLabels = isCreateRecipeLabels;
        }

        /// <summary>
        /// Here multiblend decides the mode: isMultiblend true gives recipe post-processing and
        /// false gives product post-processing. IsMultipleSitesPostProcessing, IsCreateRecipeLabels
        /// and CalculateAnalysisOnEndProduct are not assigned and stay false.
        /// </summary>
        public GenerateProductsArg(List<GenerateProductArg> generateProductArgs, string defaultConstraintTypeName, bool isMultiblend, DateTime? validFrom, DateTime? validTill,
            double? batchWeightOverride, int? ingredientPricelistIdOverride, MultiLanguageText versionInformation)
        {
            GenerateProductArgs = generateProductArgs;
            DefaultConstraintTypeName = defaultConstraintTypeName;
            IsProductPostProcessing = !isMultiblend;
            IsRecipePostProcessing = isMultiblend;
            IsMultiblend = isMultiblend;
            ValidFrom = validFrom;
            ValidTill = validTill;
            BatchWeightOverride = batchWeightOverride;
            IngredientPricelistIdOverride = ingredientPricelistIdOverride;
            VersionInformation = versionInformation;
        }

        public List<GenerateProductArg> GenerateProductArgs { get; set; }
        public string DefaultConstraintTypeName { get; set; }
        public bool IsRecipePostProcessing { get; set; }
        public bool IsProductPostProcessing { get; set; }
        public bool IsMultipleSitesPostProcessing { get; set; }
        public bool IsMultiblend { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTill { get; set; }
        public double? BatchWeightOverride { get; set; }
        public MultiLanguageText VersionInformation { get; set; }
        /// <summary>
        /// Only the first constructor with arguments can set this, and it cannot change after
        /// construction.
        /// </summary>
        public bool IsCreateRecipeLabels { get; private set; }
        public int? IngredientPricelistIdOverride { get; set; }
        public bool CalculateAnalysisOnEndProduct { get; set; }

        /// <summary>
        /// No constructor assigns this, so it stays false unless a caller sets it.
        /// </summary>
        public bool AddRecipeLinks { get; set; }
    }

    /// <summary>
    /// Class to consolidate all the input to create a batch of products.
    /// </summary>
    public class GenerateProductArg
    {
        public GenerateProductArg(NorrorelTypedId formulaTypedId, int recipeId, bool isSubRecipe, int productMasterId, bool saveProduct, bool generateReport,
             string productActivationTypeName, MultiLanguageText versionInformation = null)
        {
            FormulaTypedId = formulaTypedId;
            RecipeId = recipeId;
            IsSubRecipe = isSubRecipe;
            ProductMasterId = productMasterId;
            SaveProduct = saveProduct;
            GenerateReport = generateReport;
            ProductActivationTypeName = productActivationTypeName;
            VersionInformation = versionInformation;
            // Starts empty; the property is get-only, so the list instance stays fixed, but
            // callers can add to its contents after construction.
            ExistingActiveProducts = new List<Product>();
        }

        public NorrorelTypedId FormulaTypedId { get; }
        public int RecipeId { get; }
        public bool IsSubRecipe { get; }
        public int ProductMasterId { get; }
        public bool SaveProduct { get; }
        public bool GenerateReport { get; }
        public string ProductActivationTypeName { get; }
        public MultiLanguageText VersionInformation { get; }
        public List<Product> ExistingActiveProducts { get; }
    }
}
