/*
 * Builds the post-processing products from the main formula's product masters and prepares them
 * for use. ProductGenerateProducts fills the shared _products collection and rebuilds each
 * product's included sub-products. It then copies or refreshes formula-related data and fetches
 * ingredient and product production properties per site, one batched API call each. Those
 * properties must be loaded before the dosing-place flags and ApplyProductionProperties use them.
 * Material quantities are computed last. When a blend shared state is present, created products
 * are stored in it by recipe and product master.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing
{
    public partial class ProductGenerateProductsHelper
    {
        private readonly IBestmixSharedBusinessServices _services;
        private readonly RecipeBase _mainFormula;
        private readonly int _mainRecipeId;
        private readonly bool _addExtraIngredients;
        private readonly OverwritableCollection<Product> _products;
        private readonly Dictionary<int, List<NorrorelTypedId>> _extraIngredientMaterialIdsByProductId = new Dictionary<int, List<NorrorelTypedId>>();
        private readonly HashSet<int> _productsWithReplacedComposition = new HashSet<int>();
        private readonly FormulaHelper _formulaHelper;
        private readonly IPostProcessingProductCache _productCache;
        /// <summary>
        /// Set from the argument at the start of each ProductGenerateProducts call.
        /// </summary>
        private bool _calculateAnalysisOnEndProduct;

        /// <summary>
        /// Cria o helper que executa a geração, preparação e sincronização dos produtos do pós-processamento.
        /// </summary>
        public ProductGenerateProductsHelper(IBestmixSharedBusinessServices services, RecipeBase mainFormula, int mainRecipeId, bool addExtraIngredients, IPostProcessingProductCache productCache)
        {
            _services = services;
            _mainFormula = mainFormula;
            _mainRecipeId = mainRecipeId;
            _addExtraIngredients = addExtraIngredients;
            // Created once per helper and returned by ProductGenerateProducts itself, so the next
            // call on the same helper clears and refills the collection an earlier caller
            // received.
            _products = [];
            _productCache = productCache;
            _formulaHelper = new FormulaHelper(_services);
        }

        /// <summary>
        /// Gera os produtos de pós-processamento a partir da fórmula master e dos produtos existentes selecionados.
        /// </summary>
        public async Task<OverwritableCollection<Product>> ProductGenerateProducts(GenerateProductsArg generateProductsArg, ProductBlendPostProcessingSharedState blendSharedState)
        {
            // Clearing keeps products from a previous call from building up in the shared
            // collection.
            _products.Clear();
            _calculateAnalysisOnEndProduct = generateProductsArg.CalculateAnalysisOnEndProduct;

            string defaultConstraintTypeName = generateProductsArg?.DefaultConstraintTypeName;
            // The default constraint type is checked against the main formula only when this is
            // not product post-processing.
            if (!generateProductsArg.IsProductPostProcessing)
            {
                defaultConstraintTypeName = _formulaHelper.CheckDefaultConstraintTypeName(defaultConstraintTypeName, _mainFormula, _mainFormula.FormulateAsConcentrate, _mainFormula);
            }

            // Maps each product to a source product whose FormulaRelatedData is copied later. A
            // null value means the product's data must be fully refreshed instead.
            // CreateProductsFromMasters and DetermineIncludedSubProducts both fill it.
            var refreshFormulaRelatedDatas = new Dictionary<Product, Product>();

            await CreateProductsFromMasters(refreshFormulaRelatedDatas, defaultConstraintTypeName, generateProductsArg, blendSharedState);

            // Inclusion lists are emptied so DetermineIncludedSubProducts rebuilds them from
            // scratch. Products kept in the blend shared state from earlier runs are emptied the
            // same way.
            _products.ForEach(x =>
            {
                x.IncludedSubRecipes.Clear();
                x.IncludedSubProducts.Clear();
            });

            if (blendSharedState.HasSharedState)
            {
                blendSharedState.CreatedProductByRecipeWithProductMasterKey.Values.ForEach(x =>
                {
                    x.IncludedSubRecipes.Clear();
                    x.IncludedSubProducts.Clear();
                });
            }

            // Collects the ids of products that count as already existing when sub-products are
            // determined. The set removes duplicate ids.
            HashSet<int> existingProductIds = [];

            generateProductsArg.GenerateProductArgs.ForEach(x => { existingProductIds.AddRange(x.ExistingActiveProducts.Select(y => y.Id)); });

            // Recipe post-processing takes every included sub-product id as it is. Otherwise only
            // uncached ids are added directly. A cached product with a positive Id adds the ids
            // that DetermineProcessedIncludedSubProducts returns for each generated product. A
            // cached Id of 0 or less adds nothing.
            if (generateProductsArg.IsRecipePostProcessing)
            {
                existingProductIds.AddRange(_mainFormula.IncludedSubProducts.Select(x => x.Id).ToHashSet());
            }
            else
            {
                foreach (var subProduct in _mainFormula.IncludedSubProducts)
                {
                    if (!_productCache.ContainsKey(subProduct.Id))
                    {
                        existingProductIds.Add(subProduct.Id);
                    }
                    else
                    {
                        var cachedProduct = await _productCache.GetValueForKey(subProduct.Id);

                        if (cachedProduct.Id > 0)
                        {
                            foreach (Product product in _products)
                            {
                                existingProductIds.AddRange(DetermineProcessedIncludedSubProducts(product, cachedProduct));
                            }
                        }
                    }
                }
            }

            // Products created by earlier runs in the same blend also count as existing.
            if (blendSharedState.HasSharedState && blendSharedState.CreatedProductByRecipeWithProductMasterKey.Any())
            {
                existingProductIds.AddRange(blendSharedState.CreatedProductByRecipeWithProductMasterKey.Values.Select(product => product.Id));
            }

            foreach (Product product in _products)
            {
                // The matching argument is found by ProductMasterId. If no argument matches, null
                // is passed.
                await DetermineIncludedSubProducts(product, product, refreshFormulaRelatedDatas, existingProductIds, blendSharedState,
                    generateProductsArg.GenerateProductArgs.FirstOrDefault(x => x.ProductMasterId == product.ProductMasterId));
            }

            // A non-null source has its data cloned, so two products never share one
            // FormulaRelatedData instance. A null source triggers a full refresh.
            foreach (var refreshFormulaRelatedData in refreshFormulaRelatedDatas)
            {
                if (refreshFormulaRelatedData.Value != null)
                {
                    refreshFormulaRelatedData.Key.FormulaRelatedData = refreshFormulaRelatedData.Value.FormulaRelatedData.Clone();
                }
                else
                {
                    Product currentProduct = refreshFormulaRelatedData.Key;

                    var includedSubProducts = currentProduct.IncludedSubProducts.ToList();

                    // Before the refresh, each direct sub-product's own sub-products are detached
                    // and put back afterwards, so the refresh sees only one level. For example, if
                    // P includes A and A includes B, A's list is empty during P's refresh and
                    // contains B again afterwards.
                    Dictionary<Product, List<Product>> subTreeProducts = new Dictionary<Product, List<Product>>();

                    includedSubProducts.ForEach(p =>
                    {
                        subTreeProducts[p] = p.IncludedSubProducts.ToList();
                        p.IncludedSubProducts.Clear();
                    });

                    await _formulaHelper.RefreshFormulaRelatedData(currentProduct, true, false, false, false);

                    includedSubProducts.ForEach(p => { p.IncludedSubProducts.AddRange(subTreeProducts[p]); });
                }
            }

            // Both property lookups must finish before the dosing-place flags and
            // ApplyProductionProperties below read them.
            await GetIngredientProductionProperties();
            await GetProductProductionProperties();
            DosingPlaceHelper.SetDosingPlaceFlagForExistingMaterialConstraints(_products);

            foreach (Product product in _products)
            {
                await _formulaHelper.ApplyProductionProperties(product, true, true, true);
            }

            await MapScrapToProducts();

            await VisualizeAllData();

            if (blendSharedState.HasSharedState)
            {
                foreach (Product product in _products)
                {
                    // RecipeId is assumed to be set here. TryAdd keeps the first product stored
                    // for a key, so a later product with the same recipe and master does not
                    // replace it.
                    RecipeWithProductMasterKey key = new RecipeWithProductMasterKey(product.RecipeId!.Value, product.ProductMasterId);
                    blendSharedState.CreatedProductByRecipeWithProductMasterKey.TryAdd(key, product);
                }
            }

            // Runs last so quantities are computed from the final composition and production
            // properties.
            await CalculateMaterialsQuantity();

            return _products;
        }

        /// <summary>
        /// Recalcula a quantidade dos materiais na composição de cada produto.
        /// </summary>
        private async Task CalculateMaterialsQuantity()
        {
            // One calculation helper is shared by all products.
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_services, _formulaHelper);
            foreach (var product in _products)
            {
                await formulaCalculateCompositionAmountsHelper.CalculateMaterialsQuantity(product);
            }
        }

        /// <summary>
        /// Busca as propriedades de produção dos ingredientes por site.
        /// </summary>
        private async Task GetIngredientProductionProperties()
        {
            Dictionary<int, IEnumerable<int>> ingredientIdsBySiteId = [];

            // Products in the same domain as the main formula are left out of the ingredient
            // lookup.
            foreach (Product product in _products.Where(x => x.DomainKey != _mainFormula.DomainKey))
            {
                DetermineNeededProductionPropertyData(product, ingredientIdsBySiteId);
            }

            // Empty only when no product outside the main domain exists. Any such product adds an
            // entry for its site, even with no ingredients, and so causes the API call.
            if (!ingredientIdsBySiteId.Any())
            {
                return;
            }

            List<IngredientProductionProperty> ingredientProductionProperties =
                (await _services.ExecuteFunction(ApiFunction.FormulaGetIngredientProductionProperties, _mainFormula, new FunctionArgument().WithJsonObject(ingredientIdsBySiteId)))
                .Result.Json
                .FromJson<List<IngredientProductionProperty>>()!;


            // Each site group gets the properties whose OriginalSiteId equals that site.
            foreach (var productBySiteGrouping in _products.Where(x => x.DomainKey != _mainFormula.DomainKey).GroupBy(x => x.SiteId))
            {
                var silos = ingredientProductionProperties.Where(x => x.OriginalSiteId == productBySiteGrouping.Key);
                // If an ingredient appears more than once for a site, only its first entry is
                // kept.
                var ingredientProductionPropertiesForProductSite = silos.GroupBy(x => x.IngredientId).ToDictionary(
                    x => x.Key, // Key: Id
                    x =>
                    {
                        var s = x.First();

                        // Unlike product properties, ingredient properties also carry the dosing
                        // place id.
                        return new ProductionProperties(
                            s.RoundingFactor,
                            s.Threshold,
                            s.Capacity,
                            s.IsAvailable,
                            s.DosingPlaceId
                        );
                    }
                );

                // Every product of the site receives the same dictionary instance.
                productBySiteGrouping.ForEach(x => { x.IngredientProductionPropertiesForProductSite = ingredientProductionPropertiesForProductSite; });
            }
        }

        /// <summary>
        /// Acumula ingredientes de um produto para pedir propriedades de produção por site em um único lote.
        /// </summary>
        private static void DetermineNeededProductionPropertyData(Product product, Dictionary<int, IEnumerable<int>> ingredientIdsBySiteId)
        {
            // Only ingredient entries of the composition are collected.
            List<int> ingredientIds = [];

            foreach (CompositionValue c in product.Composition.Where(x => x.IsIngredient))
            {
                ingredientIds.Add(c.Id);
            }

            // When the site already has ids, Union merges them without duplicates. For example,
            // site 3 holding [5, 7] plus a product with [7, 9] gives {5, 7, 9}. Union is deferred
            // and is only evaluated when the dictionary is enumerated.
            if (ingredientIdsBySiteId.TryGetValue(product.SiteId, out IEnumerable<int> value))
            {
                ingredientIdsBySiteId[product.SiteId] = value.Union(ingredientIds);
            }
            else
            {
                ingredientIdsBySiteId.Add(product.SiteId, ingredientIds);
            }
        }

        /// <summary>
        /// Busca propriedades de produção dos produtos presentes na composição, agrupadas por site.
        /// </summary>
        private async Task GetProductProductionProperties()
        {
            // Unlike the ingredient lookup, this covers all products, including those in the main
            // formula's domain.
            Dictionary<int, IEnumerable<int>> productIdsBySiteId = new Dictionary<int, IEnumerable<int>>();

            // Determina os produtos necessários por site.
            foreach (Product product in _products)
            {
                // Extrai os IDs dos produtos da composição.
                IEnumerable<int> productIds = product.Composition
                    .Where(x => x.IsProduct)
                    .Select(x => x.Id)
                    .Where(x => x > 0);

                // Armazena IDs por site.
                if (productIdsBySiteId.TryGetValue(product.SiteId, out IEnumerable<int>? value))
                {
                    // Same deferred, duplicate-free merge as for ingredients. Ids of 0 or less
                    // were already filtered out.
                    productIdsBySiteId[product.SiteId] = value.Union(productIds);
                }
                else
                {
                    productIdsBySiteId.Add(product.SiteId, productIds);
                }
            }

            // Se não há produtos, sai do método.
            if (!productIdsBySiteId.Any())
            {
                // Each product adds an entry for its site, so this early return happens only when
                // there are no products at all.
                return;
            }

            // Chama API para buscar propriedades de produção.
            List<ProductProductionProperty> productionProductionProperties =
                (await _services.ExecuteFunction(ApiFunction.FormulaGetProductProductionProperties, _mainFormula, new FunctionArgument().WithJsonObject(productIdsBySiteId)))
                .Result.Json
                .FromJson<List<ProductProductionProperty>>()!;

            // Atribui propriedades de produção a cada produto, agrupando por site.
            foreach (var productBySiteGrouping in _products.GroupBy(x => x.SiteId))
            {
                // Properties are matched to the group by OriginalSiteId.
                var products = productionProductionProperties.Where(x => x.OriginalSiteId == productBySiteGrouping.Key);
                // Duplicate rows for a product id keep only the first one. The result has no
                // dosing place.
                var productProductionPropertiesForSite = products.GroupBy(x => x.ProductId)
                    .ToDictionary(
                        x => x.Key,
                        x =>
                        {
                            var p = x.First();

                            return new ProductionProperties(
                                p.RoundingFactor,
                                p.Threshold,
                                p.Capacity,
                                p.IsAvailable
                            );
                        }
                    );
                // All products of a site share one dictionary, stored as
                // ProductProductionPropertiesForFormulaSite.
                productBySiteGrouping.ForEach(x => { x.ProductProductionPropertiesForFormulaSite = productProductionPropertiesForSite; });
            }
        }

    }
}
