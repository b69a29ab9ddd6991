/*
 * Creates products from product masters for a formula during post-processing, and works out which
 * sub products each product includes. CreateProductsFromMaster narrows the masters, then creates
 * or reuses one product per master and optionally adds extra ingredients. It then leaves at most
 * one product per master active and updates batch weight and template data.
 * DetermineIncludedSubProducts walks compositions recursively and copies negative-id sub products
 * into the main product's IncludedSubProducts. The members share _products, _productCache and
 * refreshFormulaRelatedDatas, a dictionary whose null values make it act as a set of products to
 * refresh.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing
{
    public partial class ProductGenerateProductsHelper
    {
        /// <summary>
        /// Returns ids of the processed sub product and its own included sub products, when the
        /// product's composition refers to it through a positive-id product ingredient. Ids already
        /// in product.IncludedSubProducts are left out. It also rewrites negative ids on the
        /// processed sub product's included sub products when the cache knows them.
        /// </summary>
        private List<int> DetermineProcessedIncludedSubProducts(Product product, Product processedSubProduct)
        {
            OverwritableCollection<Product> includedSubProducts = new();

            foreach (var includedIngredient in product.Composition.Where(x => x.Id > 0 && x.IsProduct))
            {
                // If the processed sub product appears several times in the composition it is
                // added once per match; DistinctBy below removes the repeats.
                if (includedIngredient.Id == processedSubProduct.Id && includedIngredient.IsProduct)
                {
                    includedSubProducts.Add(processedSubProduct);

                    //also add the exist sub products from the processed product (eg: blenders in a direct buy case)
                    //because those doesn't have an id yet, we have to replace them with the product id
                    foreach (var sp in processedSubProduct.IncludedSubProducts.Where(x => x.Id < 0))
                    {
                        // RecipeId!.Value expects every negative-id included sub product to carry
                        // a recipe id. Sub products the cache cannot resolve keep their negative
                        // id.
                        if (_productCache.TryGetProductIdForRecipeIdAndVersion(sp.RecipeId!.Value, sp.Version, out var processedProductId))
                        {
                            sp.Id = processedProductId;
                        }
                    }

                    //also add the sub products from the processed product: eg. direct buy
                    includedSubProducts.AddRange(processedSubProduct.IncludedSubProducts);
                }
            }

            // Example: collected ids {5, 7, 7, -3} and product.IncludedSubProducts holding 7 give
            // [5, -3].
            return includedSubProducts
                .DistinctBy(x => x.Id)
                .Where(sp => !product.IncludedSubProducts.Any(p => p.Id == sp.Id))
                .Select(x => x.Id)
                .ToList();
        }

        /// <summary>
        /// Recursively adds every negative-id sub product reachable from product's composition to
        /// mainProduct.IncludedSubProducts. It marks product for refresh when a direct non-product
        /// sub product is marked.
        /// </summary>
        private async Task DetermineIncludedSubProducts(
            Product mainProduct,
            Product product,
            Dictionary<Product, Product> refreshFormulaRelatedDatas,
            HashSet<int> existingProductIds,
            ProductBlendPostProcessingSharedState blendSharedState,
            GenerateProductArg? generateProductArg = null)
        {
            var refreshFormulaRelatedDatasUpper = false;

            // Negative-id non-product ingredients must match exactly one entry in _products;
            // Single throws on none or several.
            foreach (var compositionValue in product.Composition.Where(x => x.Id < 0 && !x.IsProduct))
            {
                var subProduct = _products.Single(p => p.Id == compositionValue.Id);

                // The membership check stops repeats and endless recursion through shared or
                // cyclic sub products. This branch recurses without generateProductArg.
                if (!mainProduct.IncludedSubProducts.Any(sp => sp.Id == subProduct.Id))
                {
                    mainProduct.IncludedSubProducts.Add(subProduct);
                    await DetermineIncludedSubProducts(mainProduct, subProduct, refreshFormulaRelatedDatas, existingProductIds, blendSharedState);
                }

                // Checked after the recursion, so a marking made deeper down also counts here.
                refreshFormulaRelatedDatasUpper |= refreshFormulaRelatedDatas.ContainsKey(subProduct);
            }

            // Resolution order: sub formula of the main formula, then blend shared state, then the
            // argument's existing active products, then the product cache by target id.
            foreach (var compositionValue in product.Composition.Where(x => x.Id < 0 && x.IsProduct))
            {
                Product? subProduct = (Product?)_mainFormula.GetSubFormula(compositionValue.MaterialTypedId);

                // With shared state present the chain stops here, so existing active products and
                // the cache are never tried. Single throws unless exactly one created product has
                // this recipe id.
                if (subProduct == null && blendSharedState.HasSharedState)
                {
                    subProduct = blendSharedState.CreatedProductByRecipeWithProductMasterKey.Values
                        .Single(p => p.RecipeId == compositionValue.MaterialTypedId.Id);
                }
                else if (subProduct == null && generateProductArg != null
                    && generateProductArg.ExistingActiveProducts.Any(p => p.RecipeId == compositionValue.MaterialTypedId.Id))
                {
                    subProduct = generateProductArg.ExistingActiveProducts
                        .FirstOrDefault(p => p.RecipeId == compositionValue.MaterialTypedId.Id);
                }
                else if (subProduct == null)
                {
                    //this means that it is a child of another existing sub product
                    Product? subProductByTarget = await _productCache.GetValueForTargetId(compositionValue.Id);
                    subProduct = subProductByTarget;
                }

                if (subProduct == null)
                {
                    //if the subproduct is null here, that means that the main recipe's id order is incorrect
                    throw new NorrorelException(NorrorelExceptionCode.Internal, NorrorelTranslateToken.MsgBox_PostProcessingIncorrectOrder);
                }

                if (!mainProduct.IncludedSubProducts.Any(sp => sp.Id == subProduct.Id))
                {
                    mainProduct.IncludedSubProducts.Add(subProduct);
                    await DetermineIncludedSubProducts(mainProduct, subProduct, refreshFormulaRelatedDatas, existingProductIds, blendSharedState, generateProductArg);
                }
            }

            // Propagates the refresh need one level up; the null value only serves as a set
            // marker.
            if (refreshFormulaRelatedDatasUpper && !refreshFormulaRelatedDatas.ContainsKey(product))
            {
                refreshFormulaRelatedDatas.Add(product, null!);
            }
        }

        /// <summary>
        /// Returns the product made for the last matching master, or null. Returns null early when
        /// shared state holds a null product for a recipe and master pair.
        /// </summary>
        private async Task<Product?> CreateProductsFromMaster(string defaultConstraintTypeName, int productId, RecipeBase formula, int recipeId, Dictionary<string, int> productFolders, List<ProductMaster> productMasters, Dictionary<Product, Product> refreshFormulaRelatedDatas, GenerateProductsArg generateProductsArg, ProductBlendPostProcessingSharedState blendSharedState, bool useHistoricalAnalysisOverride)
        {
            productMasters = GetRelatedProductMasters(formula, recipeId, productMasters, generateProductsArg);
            // Runs before the single serialization below, so every product created in the loop
            // starts from the same initialized snapshot.
            SharedFormulaHelper.PreInitializeFormulas<Formula>([formula], null, null, null, _services.WorkingDataSet, false, false);
            var serializedFormula = formula.ToJsonWithoutRelatedData();

            var templateIds = productMasters.Select(pm => pm.TemplateId).Distinct();
            // Started early and awaited only in recipe post-processing; otherwise its result is
            // not used.
            var productMasterTemplatesTask = _services.ListObjectCache.CacheListObjects<ListProductMasterTemplate>(templateIds);

            List<Product> generatedProducts = new ();

            foreach (var productMaster in productMasters)
            {
                // Single throws unless exactly one argument matches the formula's typed id, or the
                // recipe id for non-product formulas.
                GenerateProductArg generateProductArg = formula is Product
                    ? generateProductsArg.GenerateProductArgs.Single(ga => ga.FormulaTypedId == formula.GetTypedId())
                    : generateProductsArg.GenerateProductArgs.Single(ga => ga.RecipeId == recipeId);

                var productActivationTypeName = generateProductArg.ProductActivationTypeName;
                var isSubRecipe = generateProductArg.IsSubRecipe;

                Product? createdProduct = null;
                var newlyCreatedProduct = true;
                if (blendSharedState.HasSharedState)
                {
                    RecipeWithProductMasterKey recipeWithProductMasterKey = new RecipeWithProductMasterKey(recipeId, productMaster.Id);
                    // A product already created for this recipe and master is reused, which skips
                    // creation and extra ingredients.
                    newlyCreatedProduct = !blendSharedState.CreatedProductByRecipeWithProductMasterKey.TryGetValue(recipeWithProductMasterKey, out createdProduct);
                }

                if (newlyCreatedProduct)
                {
                    var initialProduct = CreateInitialProduct(formula, serializedFormula);

                    // Pre-decrement makes ids negative and descending: starting at 0, the masters
                    // get -1, -2 and so on. The caller's counter is not changed, since productId
                    // is a value parameter.
                    createdProduct = await this.InitializeProductFromMaster(recipeId, --productId, 
                        initialProduct, productMaster, productFolders, 
                        productActivationTypeName, generateProductsArg, isSubRecipe, useHistoricalAnalysisOverride);
                    createdProduct.ArticleId ??= formula.ArticleId;
                    // Example: formula period null and data set period 3 give 3; both null give 0.
                    createdProduct.SwingPeriod = formula.SwingPeriod ?? _services.WorkingDataSet.SwingPeriod ?? 0;
                    _products.Add(createdProduct);
                }

                // Products already added to _products in earlier iterations stay there when this
                // returns.
                if (createdProduct == null)
                {
                    return null;
                }

                generatedProducts.Add(createdProduct);

                if (newlyCreatedProduct && _addExtraIngredients)
                {
                    // Snapshot of the composition before extras, used to tell which materials were
                    // added.
                    HashSet<NorrorelTypedId> compositionBefore = createdProduct.Composition.Select(x => x.MaterialTypedId).ToHashSet();

                    if (await AddExtraIngredients(
                        defaultConstraintTypeName,
                        createdProduct,
                        productMaster.ExtraIngredientValues,
                        productMaster.ExtraIngredientActionName,
                        refreshFormulaRelatedDatas,
                        blendSharedState,
                        generateProductArg))
                    {
                        // Collect the material IDs of the added extra ingredients.
                        List<NorrorelTypedId> extraMaterialIds;

                        // The whole composition is replaced, so the master's own values are
                        // recorded instead of a before/after diff.
                        if (productMaster.ExtraIngredientActionName == "ReplaceEntireComposition")
                        {
                            _productsWithReplacedComposition.Add(createdProduct.Id);
                            extraMaterialIds = productMaster.ExtraIngredientValues.Select(v => v.MaterialTypedId).ToList();
                        }
                        else
                        {
                            // Example: before {A, B}, after {A, B, C} gives [C].
                            extraMaterialIds = createdProduct.Composition
                                .Select(cv => cv.MaterialTypedId)
                                .Where(id => !compositionBefore.Contains(id))
                                .ToList();
                        }

                        if (extraMaterialIds.Count > 0)
                        {
                            _extraIngredientMaterialIdsByProductId[createdProduct.Id] = extraMaterialIds;
                        }

                        // TryAdd leaves an existing entry untouched instead of throwing.
                        refreshFormulaRelatedDatas.TryAdd(createdProduct, null!);
                    }
                }
            }

            // Per master, the first generated product stays active and is marked for refresh. If
            // it is already marked, every product of that master becomes inactive. Products
            // without a master are not touched.
            foreach (var groupedProducts in generatedProducts.Where(x => x.ProductMasterId != null).GroupBy(x => new { x.ProductMasterId }))
            {
                Product? groupedProduct = groupedProducts.First();
                if (refreshFormulaRelatedDatas.ContainsKey(groupedProduct))
                {
                    groupedProduct = null;
                }
                else
                {
                    refreshFormulaRelatedDatas.Add(groupedProduct, null!);
                }

                // Example: group [P1, P2] with P1 unmarked: P1 is added to the dictionary and P2
                // gets ActiveVersion false.
                groupedProducts.Where(gp => gp != groupedProduct).ForEach(x => x.ActiveVersion = false);
            }

            // Only products implementing IHasBatchWeight are passed on.
            await new BatchWeightHelper(_services).VisualizeBatchWeight(generatedProducts.OfType<IHasBatchWeight>().ToList());

            if (generateProductsArg.IsRecipePostProcessing)
            {
                await productMasterTemplatesTask;

                var productMasterTemplates =
                    await _services.DomainObjectCache.Cache<ProductMasterTemplate>(templateIds, true);

                SetProductMasterTemplateData(generatedProducts, productMasterTemplates);
            }

            // Null when no master matched, because the loop added nothing.
            return generatedProducts.LastOrDefault();
        }

        /// <summary>
        /// In formula post processing, we might get the RecipeBase here, because of this, we get the product master by the ProductId
        /// </summary>
        private static List<ProductMaster> GetRelatedProductMasters(RecipeBase formula, int recipeId, List<ProductMaster> productMasters, GenerateProductsArg generateProductsArg)
        {
            // Product post-processing keeps only the master named by the product's ProductMasterId
            // and expects the formula to be a Product. Otherwise masters listing the recipe id are
            // kept.
            if (generateProductsArg.IsProductPostProcessing)
            {
                var product = formula as Product;
                productMasters = productMasters.Where(x => x.Id == product!.ProductMasterId).ToList();
            }
            else
            {
                productMasters = productMasters.Where(x => x.RecipeIds.Contains(recipeId)).ToList();
            }

            return productMasters;
        }
    }
}
