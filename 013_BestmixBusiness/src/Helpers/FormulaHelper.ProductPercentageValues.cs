/*
 * Links formulas to their active products and derives the product analysis, percentage and amount
 * values that go with them. The historical path builds calculator data once and processes each
 * product that has analysis values: it clones and seeds the values, scales them by feeding rate,
 * and runs the analysis calculator. It then forces equation-supplied nutrients back to their
 * supply figures and flattens the result into per-product value lists. Percentage calculation
 * joins formulas to products on a resolved product master id. Refreshing clears a recipe's cached
 * product data and rebuilds its active product's prices and data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Formula;

namespace Bestmix.Business.Helpers
{
    public sealed partial class FormulaHelper
    {
        /// <summary>
        /// A null product list gives an empty dictionary. Products without analysis are skipped.
        /// ToDictionary throws if two products share a ProductMasterId.
        /// </summary>
        private async Task<Dictionary<int, List<ProductAnalysisValue>>> GetHistoricalProductAnalysisValuesByProductMasterId(List<Product> activeProducts, IBestmixSharedBusinessServices businessServices)
        {
            AnalysisCalculatorData analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(businessServices);

            return (activeProducts ?? Enumerable.Empty<Product>())
                .Where(p => p.Analysis != null && p.Analysis.Any())
                .Select(p =>
                {
                    AnalysisValueCollection displayValues = CalculateHistoricalProductDisplayValues(p, analysisCalculatorData);
                    return (p.ProductMasterId, GetProductAnalysisValues(displayValues));
                })
                .ToDictionary(x => x.Item1, x => x.Item2);
        }

        private static AnalysisValueCollection CalculateHistoricalProductDisplayValues(Product product, AnalysisCalculatorData analysisCalculatorData)
        {
            // The calculation below writes only to the collection returned by
            // NorrorelCloner.Clone, not to product.Analysis.
            if (product.Analysis == null || !product.Analysis.Any()) return null;
            AnalysisValueCollection clonedAnalysisValues = NorrorelCloner.Clone(product.Analysis);

            clonedAnalysisValues.ForEach(x =>
            {
                // An equation-supplied nutrient on a product with a feeding rate starts from its
                // SupplyValueOnProduct when that is set. Every other value starts from
                // PersistedValue.
                x.CalculatedValue = product.HasFeedingRate && x.SupplyFromEquation == true && x.SupplyValueOnProduct != null ?
                    x.SupplyValueOnProduct :
                    x.PersistedValue;
            });
            // Non-equation values are scaled by feeding rate unless the composition is absolute,
            // e.g. persisted 2.5 with feeding rate 0.4 becomes 1.0. Equation-supplied values are
            // left out of the scaling because they were seeded from an on-product figure.
            if (product.HasFeedingRate && !product.HasAbsoluteComposition)
            {
                clonedAnalysisValues.Where(x => !(x.SupplyFromEquation ?? false)).ForEach(x =>
                {
                    x.CalculatedValue = x.CalculatedValue * product.FeedingRate;
                });
            }

            // Throws InvalidOperationException before any calculation when the application
            // settings lack the dry matter or moisture nutrient id.
            ImmutableAnalysisContext context = new(clonedAnalysisValues,
                product.AnalysisBase, product.AnalysisBaseValue, analysisCalculatorData.ApplicationSettings.SystemNutrientDryMatterId ?? throw new InvalidOperationException("DryMatter not set"), analysisCalculatorData.ApplicationSettings.SystemNutrientMoistureId ?? throw new InvalidOperationException("Moisture not set"),
                analysisCalculatorData.NutrientsById, analysisCalculatorData.UnitsById, referenceNutrientId: product.ReferenceNutrientId, referenceNutrientBase: product.ReferenceNutrientBase, referenceNutrientValue: product.ReferenceNutrientValue,
                density: product.Density, perBaseForAnalysisUnit: product.PerBaseForAnalysisUnit)
            {
                CalculateAnalysisOnEndProduct = product.CalculateAnalysisOnEndProduct,
                InclusionRate = product.InclusionRate
            };

            // The context holds the cloned collection, so the display values are computed into
            // those same objects.
            new AnalysisCalculator(context, analysisCalculatorData.UnitConverterNutrient, analysisCalculatorData.LazyNutrientExpressionsCalculator)
                .CalculateAnalysisDisplayValues();

            // For equation-supplied nutrients the calculator's results are discarded: every value
            // and display value is replaced by its supply counterpart. A missing display object is
            // created first so the Value assignment cannot hit null. A null supply display leaves
            // Value null.
            foreach (AnalysisValue avCalculatorData in clonedAnalysisValues.Where(x => x.SupplyFromEquation ?? false))
            {
                avCalculatorData.ValueAbsolute = avCalculatorData.SupplyValueAbsolute;
                avCalculatorData.ValueOnProduct = avCalculatorData.SupplyValueOnProduct;
                avCalculatorData.ValueOnDryMatter = avCalculatorData.SupplyValueOnDryMatter;
                avCalculatorData.ValueOnReferenceNutrient = avCalculatorData.SupplyValueOnReferenceNutrient;
                avCalculatorData.ValueOnVolume = avCalculatorData.SupplyValueOnVolume;

                avCalculatorData.DisplayValueAbsolute ??= new AnalysisDisplayValue();
                avCalculatorData.DisplayValueAbsolute.Value = avCalculatorData.DisplaySupplyValueAbsolute?.Value;

                avCalculatorData.DisplayValueOnProduct ??= new AnalysisDisplayValue();
                avCalculatorData.DisplayValueOnProduct.Value = avCalculatorData.DisplaySupplyValueOnProduct?.Value;

                avCalculatorData.DisplayValueOnDryMatter ??= new AnalysisDisplayValue();
                avCalculatorData.DisplayValueOnDryMatter.Value = avCalculatorData.DisplaySupplyValueOnDryMatter?.Value;

                avCalculatorData.DisplayValueOnReferenceNutrient ??= new AnalysisDisplayValue();
                avCalculatorData.DisplayValueOnReferenceNutrient.Value = avCalculatorData.DisplaySupplyValueOnReferenceNutrient?.Value;

                avCalculatorData.DisplayValueOnVolume ??= new AnalysisDisplayValue();
                avCalculatorData.DisplayValueOnVolume.Value = avCalculatorData.DisplaySupplyValueOnVolume?.Value;
            }

            return clonedAnalysisValues;
        }

        private static List<ProductAnalysisValue> GetProductAnalysisValues(AnalysisValueCollection analysisValues)
        {
            // A null display object maps to a null value, so the DTO list keeps one entry per
            // nutrient even where nothing was calculated.
            return analysisValues
                .Select(x => new ProductAnalysisValue
                {
                    NutrientId = x.NutrientId,
                    DisplayValueAbsolute = x.DisplayValueAbsolute?.Value,
                    DisplayValueOnProduct = x.DisplayValueOnProduct?.Value,
                    DisplayValueOnDryMatter = x.DisplayValueOnDryMatter?.Value,
                    DisplayValueOnReferenceNutrient = x.DisplayValueOnReferenceNutrient?.Value,
                    DisplayValueOnVolume = x.DisplayValueOnVolume?.Value,
                    DisplaySupplyValueAbsolute = x.DisplaySupplyValueAbsolute?.Value,
                    DisplaySupplyValueOnProduct = x.DisplaySupplyValueOnProduct?.Value,
                    DisplaySupplyValueOnDryMatter = x.DisplaySupplyValueOnDryMatter?.Value,
                    DisplaySupplyValueOnReferenceNutrient = x.DisplaySupplyValueOnReferenceNutrient?.Value,
                    DisplaySupplyValueOnVolume = x.DisplaySupplyValueOnVolume?.Value,
                    SupplyFromEquation = x.SupplyFromEquation,
                })
                .ToList();
        }

        /// <summary>
        /// Produces the join key for CalculateProductPercentageValues. A recipe gives its own id. A
        /// concentrate ration gives the id of its concentrate recipe looked up by
        /// ConcentrateRecipeId. Anything else, or a lookup that finds no recipe, gives null.
        /// </summary>
        private int? ActiveProductProductMasterId(Formula formula, Dictionary<int, Recipe> concentrateRecipesById)
        {
            if (formula is Recipe recipe)
            {
                return recipe.ActiveProductProductMasterId;
            }

            if (formula is Ration { FormulateAsConcentrate: true, ConcentrateRecipeId: not null } ration)
            {
                return concentrateRecipesById.GetValueForKey(ration.ConcentrateRecipeId.Value)?.ActiveProductProductMasterId;
            }

            return null;
        }

        public async Task CalculateProductPercentageValues(List<Formula> activeProductFormulas, List<Product> activeProducts, Dictionary<int, Recipe> concentrateRecipesById = null)
        {
            // Nothing happens unless both lists are non-empty.
            if (activeProductFormulas?.Any() == true && activeProducts?.Any() == true)
            {
                ProductVisualAmountPercentageHelper productAmountHelper = new(_businessServices);

                // Concentrate recipes are loaded only when the caller did not supply them, which
                // spares a load when the dictionary is already at hand.
                concentrateRecipesById ??= await GetConcentrateRecipes(activeProductFormulas.OfType<Ration>().ToList());

                // A formula whose key is null matches no product. A formula matching several
                // products is processed once per product.
                foreach ((Formula joinedFormula, Product product) in activeProductFormulas!.Join(activeProducts,
                    x => ActiveProductProductMasterId(x, concentrateRecipesById),
                    x => x.ProductMasterId,
                    (formula, product) => (formula, product)))
                {
                    var formula = joinedFormula;
                    // For a concentrate ration the percentages belong to its included concentrate
                    // sub recipe. If none is marked IsConcentrate the ration is kept, and the
                    // Recipe check below decides whether it is processed.
                    if (formula is Ration { FormulateAsConcentrate: true } ration && ration.ConcentrateRecipeId.HasValue)
                    {
                        formula = formula.IncludedSubRecipes.FirstOrDefault(y => y.IsConcentrate) ?? formula;
                    }

                    if (formula is Recipe recipe)
                    {
                        // Pairs are awaited one at a time, in join order.
                        await productAmountHelper.CalculateVisualAmountPercentage(recipe, product);
                    }
                }
            }
        }

        /// <summary>
        /// Copies OverlayPrice from each formula's included sub recipes onto the matching sub
        /// products, matched by RecipeId. Unmatched products and sub products are left unchanged.
        /// On duplicate ids the first match wins.
        /// </summary>
        private static void SyncIncludedFormulaProperties(List<Formula> activeProductFormulas, List<Product> activeProducts)
        {
            foreach (Product activeProduct in activeProducts)
            {
                Formula formula = activeProductFormulas.FirstOrDefault(x => x.Id == activeProduct.RecipeId);
                if (formula != null)
                {
                    foreach (Product subProduct in activeProduct.IncludedSubProducts)
                    {
                        Recipe subProductFormula = formula.IncludedSubRecipes.FirstOrDefault(x => x.Id == subProduct.RecipeId);
                        if (subProductFormula != null)
                        {
                            subProduct.OverlayPrice = subProductFormula.OverlayPrice;
                        }
                    }
                }
            }
        }

        public async Task RefreshActiveProduct(Formula formula)
        {
            // Works on the formula itself when it is a recipe, or on the first concentrate sub
            // recipe of a concentrate ration. Otherwise the method does nothing.
            Recipe formulaRecipe = (formula as Recipe) ?? (formula is Ration { FormulateAsConcentrate: true } ? formula.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate) : null);
            if (formulaRecipe != null)
            {
                // The cached product data is cleared even when the recipe has no active or
                // reference active product.
                formulaRecipe.FormulaRelatedData.ProductData = null;
                if (formulaRecipe.ActiveProductProductMasterId != null || formulaRecipe.ReferenceActiveProductProductMasterId != null)
                {
                    (List<Formula> activeProductFormulas, List<Product> activeProducts) = await DetermineActiveProducts([formula], initialize: false);
                    if (activeProducts?.Any() == true)
                    {
                        // Only the first active product found is refreshed.
                        Product activeProduct = activeProducts.First();
                        // The product receives clones of all four of the formula's price lists
                        // rather than the formula's own list objects.
                        activeProduct.Prices = NorrorelCloner.Clone(formula.Prices);
                        activeProduct.RemovedPrices = NorrorelCloner.Clone(formula.RemovedPrices);
                        activeProduct.PricesToRevert = NorrorelCloner.Clone(formula.PricesToRevert);
                        activeProduct.RemovedPricesToRevert = NorrorelCloner.Clone(formula.RemovedPricesToRevert);

                        // Carries the formula's dirty price flag over so that the product's prices
                        // count as changed as well.
                        if (formula.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.Prices))
                        {
                            activeProduct.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Prices);
                        }

                        FormulaCalculatePricesHelper helper = new(_businessServices);
                        // Prices are recalculated before SetActiveProductsData uses the product's
                        // formula cache.
                        await helper.UpdatePriceData([activeProduct], true, true, null);
                        await SetActiveProductsData(activeProductFormulas, activeProducts, activeProduct.FormulaRelatedData.FormulaCache, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sets AmountAbsolute to AmountOnBase, multiplied by the product's dry matter value for
        /// AbsoluteOnDryMatter lines. For example, 50 on dry matter with a dry matter value of 0.88
        /// gives 44. A null dry matter value makes such a line's amount null.
        /// </summary>
        public void CalculateProductAmountsAbsolute(Product product)
        {
            double? dryMatterValue = product.DryMatterValue;
            product.Composition.ForEach(x =>
            {
                x.AmountAbsolute = x.AmountOnBase;
                if (x.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name)
                {
                    x.AmountAbsolute *= dryMatterValue;
                }
            });
        }
    }
}
