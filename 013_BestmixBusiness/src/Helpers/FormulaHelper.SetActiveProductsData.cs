/*
 * Fills each active product formula's related product data for preview: prices, version,
 * composition with site availability, analysis values and historical analysis taken from the
 * matching active product. First the products get visual amounts and prices, and, where a recipe
 * needs it, ingredient analysis and a needed-mode analysis pass. Formulas are then paired with
 * products the user may read, through two left outer joins. The first join uses the formula's own
 * active product master id. The second uses the reference recipe's, for recipes whose template
 * takes the product from the reference recipe. Results are written to the formula or, for rations
 * formulated as concentrate, to their concentrate sub recipe.
 */
#region

using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;

#endregion

namespace Bestmix.Business.Helpers;

public sealed partial class FormulaHelper
{
    /// <summary>
    /// Fills the product related data of the active product formulas for preview/visual calculations.
    /// </summary>
    public async Task SetActiveProductsData(
        List<Formula> activeProductFormulas,
        List<Product> activeProducts,
        FormulaCache formulaCache,
        Dictionary<int, Recipe> concentrateRecipesById = null)
    {
        // Fetched before the guard below, keyed by product master id, and read only in the Recipe
        // branch near the end.
        var historicalProductAnalysisByProductMasterId =
            await GetHistoricalProductAnalysisValuesByProductMasterId(activeProducts, _businessServices);

        // If either list is null or empty, nothing below runs and no formula gets product data.
        if (activeProductFormulas != null && activeProductFormulas.Any() && activeProducts != null && activeProducts.Any())
        {
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, this);

            foreach (var product in activeProducts)
            {
                // The same product is passed as both of the first two arguments, so the visual
                // percentages are worked out relative to the product itself.
                formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(product, product, null);
            }

            var businessServices = _businessServices;
            int? priceSiteId = null;
            int? distributionCenterId = null;
            // Both ids are left null, so the helper is built with no price site and no
            // distribution center.
            var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(businessServices, priceSiteId, distributionCenterId);

            // Runs before prices are calculated, so the included formula properties are in sync
            // first.
            SyncIncludedFormulaProperties(activeProductFormulas, activeProducts);

            // Only products that are also Formula instances get their prices calculated here.
            await formulaCalculatePricesHelper.CalculatePrices(activeProducts.OfType<Formula>().ToList(), true, true,
                true, true, true, false);

            // Collects the master ids that need analysis: each recipe's active product, plus the
            // reference recipe's active product when the recipe template takes the product from
            // the reference recipe. The hash set drops duplicates.
            var calculateAnalysisForProductMasters = activeProductFormulas.OfType<Recipe>().Select(x => x.ActiveProductProductMasterId)
                .Union(activeProductFormulas.OfType<Recipe>().Where(x => x.RecipeTemplate?.UseProductFromReferenceRecipe == true && x.ReferenceRecipe != null)
                    .Select(x => x.ReferenceRecipe.ActiveProductProductMasterId))
                .ToHashSet();
            // Keeps only the active products whose master id is in that set, so products that no
            // recipe points to skip the analysis step.
            var calculateAnalysisForProducts = activeProducts.Where(x => calculateAnalysisForProductMasters.Contains(((Formula) x).ProductMasterId)).OfType<Formula>()
                .ToList();
            if (calculateAnalysisForProducts.Any())
            {
                foreach (var formula in calculateAnalysisForProducts)
                {
                    // Ingredient analysis is read from each product's composition before
                    // CalculateAnalysis runs on the same list.
                    await formulaCalculateCompositionAmountsHelper.GetIngredientAnalysisFromComposition(formula, formulaCache, true, false);
                }

                await CalculateAnalysis(calculateAnalysisForProducts, formulaCache, CalculateAnalysisMode.Needed, false, true);
            }

            // Uses the caller's dictionary when given; otherwise it is loaded from the rations in
            // the formula list.
            concentrateRecipesById ??= await GetConcentrateRecipes(activeProductFormulas.OfType<Ration>().ToList());
            // Only products the user may read can be joined below. A formula whose product is
            // filtered out is kept, but gets no product data.
            var allowedProducts = await _businessServices.SecurityManager.FilterAllowedDomainObjects(activeProducts, EntityPermission.Read);

            // Each GroupJoin with SelectMany and DefaultIfEmpty is a left outer join, so every
            // formula yields at least one row, with a null product when nothing matches. The
            // direct match wins over the reference recipe's product. Example: a recipe with no
            // allowed product of its own, whose template flag is set and whose reference recipe's
            // product is allowed, gets the reference product. If several allowed products share a
            // master id, the formula yields one row per match. The query is deferred and runs when
            // the loop below enumerates it.
            var productWithProductionProperties = activeProductFormulas.Select(formula => new { formula, keyRecipeProduct = ActiveProductProductMasterId(formula, concentrateRecipesById) })
                .GroupJoin(
                    allowedProducts,
                    a => a.keyRecipeProduct,
                    recipeProduct => recipeProduct.ProductMasterId,
                    (a, matchingRecipeProducts) => new { a, matchingRecipeProducts })
                .SelectMany(a => a.matchingRecipeProducts.DefaultIfEmpty(), (a, recipeProduct) => new { a, recipeProduct })
                .Select(a => new
                {
                    a,
                    keyReferenceRecipe = (a.a.a.formula as Recipe) is { RecipeTemplate.UseProductFromReferenceRecipe: true } rcp ? rcp.ReferenceRecipe?.ActiveProductProductMasterId : null
                })
                .GroupJoin(
                    allowedProducts,
                    a => a.keyReferenceRecipe,
                    referenceRecipeProduct => referenceRecipeProduct.ProductMasterId,
                    (a, matchingReferenceRecipeProducts) => new { a, matchingReferenceRecipeProducts })
                .SelectMany(a => a.matchingReferenceRecipeProducts.DefaultIfEmpty(), (a, referenceRecipeProduct) => new { a, referenceRecipeProduct })
                .Select(a => new { a.a.a.a.a.a.formula, product = a.a.a.a.recipeProduct ?? a.referenceRecipeProduct });
            
            foreach (var entry in productWithProductionProperties)
            {
                var formula = entry.formula;
                // For a ration formulated as concentrate that has a concentrate recipe id, the
                // data goes to its first included concentrate sub recipe. If there is none, it
                // falls back to the ration.
                if (formula is Ration { FormulateAsConcentrate: true } ration && ration.ConcentrateRecipeId.HasValue)
                    formula = formula.IncludedSubRecipes.FirstOrDefault(y => y.IsConcentrate) ?? formula;

                if (entry.product != null)
                {
                    // A new object replaces any earlier product data, so values from a prior call
                    // or an earlier row do not carry over.
                    formula.FormulaRelatedData.ProductData = new FormulaRelatedProductData();
                    formula.FormulaRelatedData.ProductData.VisualProductPrice = entry.product.VisualTotalPriceOnProduct;
                    formula.FormulaRelatedData.ProductData.VisualHistoricalProductPrice =
                        await formulaCalculatePricesHelper.GetHistoricalProductPrice(entry.product);
                    formula.FormulaRelatedData.ProductData.ProductVersion = entry.product.Version;
                    formula.FormulaRelatedData.ProductData.ProductCreatedOn = entry.product.CreatedOn;

                    SharedFormulaHelper.FillProductDataOnTop(formula, false);

                    // Built per matched product, because availability is asked in that product's
                    // context.
                    var formulaCalculateProductionPropertiesHelper =
                        new FormulaCalculateProductionPropertiesHelper(_businessServices, entry.product, entry.product);

                    // Capacity is preset to the composition count. One value is added per
                    // composition entry, in the product's order.
                    formula.FormulaRelatedData.ProductData.ProductComposition =
                        new List<ProductCompositionValue>(entry.product.Composition.Count);

                    foreach (var compositionValue in entry.product.Composition)
                    {
                        var available = await formulaCalculateProductionPropertiesHelper.IsAvailable(
                            compositionValue.MaterialTypeName, compositionValue.Id);
                        int? recipeId = null;
                        // A recipe id is set only when the composition entry is a product and its
                        // sub formula resolves to a Product; otherwise it stays null.
                        if (compositionValue.IsProduct && entry.product.GetSubFormula(compositionValue.MaterialTypedId) is Product subProduct)
                            recipeId = subProduct.RecipeId;
                        var composition = new ProductCompositionValue
                        {
                            MaterialId = compositionValue.Id,
                            MaterialTypeName = compositionValue.MaterialTypeName,
                            RecipeId = recipeId,
                            VisualAmountPercentage = compositionValue.VisualAmountPercentage,
                            AvailableForSite = available,
                            VisualPrice = compositionValue.VisualPrice,
                            VisualPriceOnDM = compositionValue.VisualPriceOnDM,
                            VisualPriceOnPercentDM = compositionValue.VisualPriceOnPercentDM,
                            IngredientPriceSiteId = compositionValue.IngredientPriceSiteId,
                            IngredientPriceCustomerId = compositionValue.IngredientPriceCustomerId,
                            IsPriceOverlay = compositionValue.IsPriceOverlay,
                            IsPriceDefault = compositionValue.IsPriceDefault
                        };

                        formula.FormulaRelatedData.ProductData.ProductComposition.Add(composition);
                    }

                    formula.FormulaRelatedData.ProductData.ProductAnalysis = new List<ProductAnalysisValue>();
                    formula.FormulaRelatedData.ProductData.HistoricalProductAnalysis = new List<ProductAnalysisValue>();
                    formula.FormulaRelatedData.ProductData.AllowManualAnalysis = entry.product.AllowManualAnalysis;
                    // Tests the original entry.formula, not the possibly redirected concentrate
                    // sub recipe. Only entries whose input formula is a Recipe get analysis
                    // values. For others both lists stay empty.
                    if (entry.formula is Recipe)
                    {
                        // Only nutrients with an absolute display value are copied. The other
                        // display values come across as their Value, or null when absent.
                        formula.FormulaRelatedData.ProductData.ProductAnalysis.AddRange(entry.product.Analysis
                            .Where(y => y.DisplayValueAbsolute != null)
                            .Select(y => new ProductAnalysisValue
                            {
                                NutrientId = y.NutrientId,
                                DisplayValueAbsolute = y.DisplayValueAbsolute?.Value,
                                DisplayValueOnProduct = y.DisplayValueOnProduct?.Value,
                                DisplayValueOnDryMatter = y.DisplayValueOnDryMatter?.Value,
                                DisplayValueOnReferenceNutrient = y.DisplayValueOnReferenceNutrient?.Value,
                                DisplayValueOnVolume = y.DisplayValueOnVolume?.Value,
                                DisplaySupplyValueAbsolute = y.DisplaySupplyValueAbsolute?.Value,
                                DisplaySupplyValueOnProduct = y.DisplaySupplyValueOnProduct?.Value,
                                DisplaySupplyValueOnDryMatter = y.DisplaySupplyValueOnDryMatter?.Value,
                                DisplaySupplyValueOnReferenceNutrient = y.DisplaySupplyValueOnReferenceNutrient?.Value,
                                DisplaySupplyValueOnVolume = y.DisplaySupplyValueOnVolume?.Value,
                                SupplyFromEquation = y.SupplyFromEquation,
                            }));
                        // Historical values are added only when the product's master id was found
                        // in the lookup made at the start.
                        if (historicalProductAnalysisByProductMasterId.TryGetValue(entry.product.ProductMasterId, out var historicalAnalysisValues))
                            formula.FormulaRelatedData.ProductData.HistoricalProductAnalysis.AddRange(historicalAnalysisValues);
                    }

                    // Supply values on the product are cleared after they have been copied above,
                    // and for every matched product whatever the formula type. A later row that
                    // shares this product copies null supply values.
                    entry.product.Analysis.ForEach(analysisValue =>
                    {
                        analysisValue.DisplaySupplyValueAbsolute = null;
                        analysisValue.DisplaySupplyValueOnProduct = null;
                        analysisValue.DisplaySupplyValueOnDryMatter = null;
                        analysisValue.DisplaySupplyValueOnReferenceNutrient = null;
                        analysisValue.DisplaySupplyValueOnVolume = null;
                        analysisValue.SupplyFromEquation = null;
                    });
                }
            }
        }
    }
}
