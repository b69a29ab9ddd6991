/*
 * Checks whether a product may be used for a production order with regard to customer-specific
 * materials. The result is an error token in the response string, or null when there is no
 * objection. A missing or zero product id skips the check.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderVerifyProduct), false)]
public class ProductionOrderVerifyProduct : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var productId = args.Int.GetValueOrDefault();
        string errorToken = null;
        if (productId != 0)
        {
            var product = await BusinessServices.DomainObjectCache.Cache<Product>(productId);
            errorToken = await ValidateForCustomerMaterials(product);
        }
        return FunctionResponse.Ok().WithString(errorToken);
    }

    private async Task<string> ValidateForCustomerMaterials(Product product)
    {
        string errorToken = null;
        // Only an order without a customer that is given a product with a customer is checked. For
        // example, a customer-free order given a customer product whose composition holds an
        // ingredient with a customer gets the token.
        if (!Entity.HasCustomer && product.HasCustomer)
        {
            var ingredientIds = product.Composition.Where(x => x.IsIngredient).Select(x => x.Id);
            // The entries are cached first so that Get can read them from the list object cache.
            await BusinessServices.ListObjectCache.CacheListObjects<ListIngredient>(ingredientIds);
            var ingredients = BusinessServices.ListObjectCache.Get<ListIngredient>(ingredientIds);

            var productIds = product.Composition.Where(x => x.IsProduct).Select(x => x.Id);
            await BusinessServices.ListObjectCache.CacheListObjects<ListProduct>(productIds);
            var products = BusinessServices.ListObjectCache.Get<ListProduct>(productIds);

            if (ingredients.Any(x => x.HasCustomer) || products.Any(x => x.HasCustomer))
            {
                errorToken = BestmixToken.MsgBox_InvalidProductCompositionHasCustomerMaterials.Name;
            }
        }
        return errorToken;
    }
}
