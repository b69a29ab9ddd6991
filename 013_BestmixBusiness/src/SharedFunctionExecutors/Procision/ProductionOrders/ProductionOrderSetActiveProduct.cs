using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;

using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjects.Procision;
using System;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

/// <summary>
/// Shared function <see cref="SharedFunction.ProductionOrderSetActiveProduct"/> returns all related products
/// to add them as main product version selection.
/// It selects the active version
/// and runs the formula shared function
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetActiveProduct))]
public class ProductionOrderSetActiveProduct : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Products from the master are echoed back unchanged at the end for the version selection
        // list.
        List<ListProduct>? productsFromMaster = args.Json.FromJson<List<ListProduct>>();
        int? selectedProductId;
        double factor;

        // With no products, the version is set with id 0 (from GetValueOrDefault) and factor 1.
        if (productsFromMaster.IsNullOrEmpty())
        {
            selectedProductId = null;
            factor = 1;
        }
        else
        {
            ListProduct? activeProduct = productsFromMaster!.FirstOrDefault(p => p.ActiveVersion);
            // if there is no active version available, select the "newest" one
            if (activeProduct == null && productsFromMaster!.Any())
            {
                // take the product with the highest version number (quick & dirty but enough for the moment)
                activeProduct = productsFromMaster!.OrderByDescending(x => x.Version).First();
            }
            // With products present an active product is always found, by flag or by highest
            // version.
            selectedProductId = activeProduct?.Id;
            factor = activeProduct?.FormulaEvaporationFactor ?? 1;

            // No matter what the end user has selected:
            // If copied from another customer - we must search for a matching product on this customer (owned standard products may have the same productId)
            if (!Entity.HasCustomer && activeProduct != null && activeProduct.HasCustomer)
            {
                selectedProductId = null;
                IEnumerable<int> productIdsFromMaster =
                [
                    activeProduct.Id
                ];
                // The active product is tried first so it stays selected when it qualifies.
                var productIdWithFactor = await FindProduct(productIdsFromMaster);
                selectedProductId = productIdWithFactor.ProductId;
                factor = productIdWithFactor.Factor;
                // When none found, search on other than active versions
                if (selectedProductId == null)
                {
                    // Remaining versions are tried newest first; the first qualifying one wins.
                    productIdsFromMaster = productsFromMaster!
                        .Where(x => x != activeProduct)
                        .OrderByDescending(x => x.Version)
                        .Select(x => x.Id);
                    productIdWithFactor = await FindProduct(productIdsFromMaster);
                    selectedProductId = productIdWithFactor.ProductId;
                    factor = productIdWithFactor.Factor;
                }
                if (selectedProductId == null)
                {
                    // If no version qualifies, fall back to the active product and its evaporation
                    // factor.
                    selectedProductId = activeProduct.Id;
                    factor = activeProduct.FormulaEvaporationFactor;
                }
            }
        }

        // A null selection is passed on as id 0.
        var arg = new ProductionOrderSetProductVersionArg(selectedProductId.GetValueOrDefault(), factor);
        await ExecuteSharedFunction(SharedFunction.ProductionOrderSetProductVersion, Entity, arg);

        return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(productsFromMaster));
    }

    /// <summary>
    /// Returns the first product whose composition contains no customer-specific ingredient or
    /// sub-product, or (null, 1) if none does.
    /// </summary>
    private async Task<(int? ProductId, double Factor)> FindProduct(IEnumerable<int> productIdsFromMaster)
    {
        foreach (Product copyFromProduct in await BusinessServices.DomainObjectCache.Cache<Product>(productIdsFromMaster))
        {
            // copied formula contains nIngredient (material,resid,other) id
            var ingredientIds = copyFromProduct.Composition
                .Where(x => x.IsIngredient)
                .Select(x => x.Id);
            // must determine all NIngredients and check if there is one customer specific
            await BusinessServices.ListObjectCache.CacheListObjects<ListIngredient>(ingredientIds);
            // List objects are cached first so this lookup finds every ingredient.
            List<ListIngredient> ingredients = BusinessServices.ListObjectCache.Get<ListIngredient>(ingredientIds);

            // copied formula contains nProduct > intermediate version - the same
            var productIds = copyFromProduct.Composition
                .Where(x => x.IsProduct)
                .Select(x => x.Id);
            // must determine all listProducts and check if there is one customer specific
            await BusinessServices.ListObjectCache.CacheListObjects<ListProduct>(productIds);
            List<ListProduct> products = BusinessServices.ListObjectCache.Get<ListProduct>(productIds);

            // can be used when all products and ingredients are all not customer specific
            if (!ingredients.Any(x => x.HasCustomer)
                && !products.Any(x => x.HasCustomer))
            {
                // The product's own evaporation factor is returned with its id.
                return (copyFromProduct.Id, copyFromProduct.EvaporationFactor);
            }
        }
        return (null, 1);
    }
}
