/*
 * Regenerates the product list of a recipe or product entity through ProductGenerateProductsHelper
 * and stores the result in Entity.Products. When the argument marks post-processing, the entity is
 * treated as a Product, the helper works from its RecipeId instead of the entity's own id, and the
 * product-details flag is turned off. Internal framework errors become a failed response carrying
 * their message token.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.Formulas.PostProcessing;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Formulas;


namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("ProductGenerateProducts")]
    public class ProductGenerateProducts : BestmixSharedFunctionExecutor<RecipeBase>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var sharedFuncArgs = args?.Json.FromJson<GenerateProductsArg>();
            var productId = Entity.Id;
            var isProductDetails = true;
            // In post-processing mode the entity must be a Product whose RecipeId has a value,
            // because both the cast and .Value depend on it.
            if (sharedFuncArgs.IsProductPostProcessing)
            {
                productId = (Entity as Product).RecipeId.Value;
                isProductDetails = false;
            }

            // A new cache is created for each execution and handed to the helper, so nothing
            // cached here outlives this call.
            var productPostProcessingProductCache = new ProductPostProcessingProductCache(BusinessServices);
            var productGenerateProductsHelper = new ProductGenerateProductsHelper(BusinessServices, Entity, productId, isProductDetails, productPostProcessingProductCache);

            try
            {
                // Entity.Products is replaced only when generation completes. If the helper
                // throws, the previous list stays in place.
                Entity.Products = await productGenerateProductsHelper.ProductGenerateProducts(sharedFuncArgs, new ProductBlendPostProcessingSharedState(false, null));
            }
            catch (NorrorelException e)
            {
                // Only internal errors become a failed response. Any other NorrorelException is
                // rethrown to the caller.
                if (e.Code == NorrorelExceptionCode.Internal)
                {
                    return FunctionResponse.Fail(e.MessageToken);
                }
                throw;
            }

            return FunctionResponse.Ok();
        }
    }
}
