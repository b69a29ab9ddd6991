/*
 * Clears the production order's collections and, when a product id is given, fills the order from
 * that product's reference nutrient and constraints. It returns a result object that carries any
 * error token. For multilevel orders, an API function first creates the included production orders
 * for the product, and the returned main product is cached. Those included orders are then mapped
 * onto the main order's constraints and declaration constraints. When an error is present after
 * included orders were created, they are deleted through another API call. The response is Ok on
 * every path, so callers must check HasError on the result rather than the response status.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderApplyConstraintsFromProduct))]
public class ProductionOrderApplyConstraintsFromProduct : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        ProductionOrderApplyConstraintsFromProductArg applyArg = args.Json.FromJson<ProductionOrderApplyConstraintsFromProductArg>()!;
        ProductionOrderApplyConstraintsFromProductResult applyResult = new(Entity.Id);
        // Clearing comes first, so a product id of 0 leaves the order with empty collections and
        // an error-free result.
        Entity.ClearCollections();
        if (applyArg.ProductId != 0)
        {
            int mainLinkedProductId = applyArg.ProductId;
            Dictionary<ProductionOrderWithProductKey, ProductionOrder>? includedProductionOrderByParentAndProductKey = null;
            if (Entity.AllowMultilevel)
            {
                // PreviousIncludedProductionOrderIds is forwarded to the creating function; its
                // ErrorTokenName decides whether the rest of the apply runs.
                ProductionOrderCreateIncludedProductionOrdersForProductionOrderResult createResult = (await ExecuteFunction(
                    Domain.ApiFunctions.ApiFunction.ProductionOrderCreateIncludedProductionOrdersForProductionOrder,
                    new ProductionOrderCreateIncludedProductionOrdersForProductionOrderArg(
                        Entity.Code,
                        mainLinkedProductId,
                        Entity.DomainSubTypeName,
                        Entity.TemplateId,
                        Entity.FolderId,
                        Entity.SiteId,
                        Entity.CustomerId,
                        applyArg.UseProductCompositionAsConstraints,
                        applyArg.PreviousIncludedProductionOrderIds))
                ).Result.Json.FromJson<ProductionOrderCreateIncludedProductionOrdersForProductionOrderResult>()!;
                applyResult = new ProductionOrderApplyConstraintsFromProductResult(Entity.Id, createResult.ErrorTokenName);
                if (!applyResult.HasError)
                {
                    // The pairs are copied into a dictionary keyed by parent and product. The main
                    // product is cached so the cache lookup below can resolve it.
                    includedProductionOrderByParentAndProductKey = createResult.IncludedProductionOrderByParentAndProduct.ToDictionary(kv => kv.Key, kv => kv.Value);
                    BusinessServices.DomainObjectCache.AddToCache(createResult.MainLinkedProduct! );
                }
            }

            if (!applyResult.HasError)
            {
                // For a non-multilevel order, this cache lookup is the only source of the product.
                Product mainLinkedProduct = await BusinessServices.DomainObjectCache.Cache<Product>(mainLinkedProductId);

                // The reference nutrient is copied from the product before it is visualized,
                // because visualization reads it from the entity.
                Entity.ReferenceNutrientId = mainLinkedProduct.ReferenceNutrientId;
                Entity.ReferenceNutrientValue = mainLinkedProduct.ReferenceNutrientValue;
                await new ReferenceNutrientHelper(BusinessServices).VisualizeReferenceNutrientValue([Entity as IHasReferenceNutrient]);

                // The unit system is set from the working data set before constraints are applied.
                Entity.UnitSystemId = WorkingDataSet.UnitSystemId;
                // The helper receives the current result and returns the result to continue with,
                // which may carry an error.
                applyResult = ProductionOrderInitializationHelper.ApplyConstraintsToProductionOrder(Entity, mainLinkedProduct, applyArg.UseProductCompositionAsConstraints, applyResult);

                if (Entity.AllowMultilevel)
                {
                    // The dictionary is null when the order is not multilevel or creation failed;
                    // an empty dictionary also skips mapping and deletion.
                    if (includedProductionOrderByParentAndProductKey is { Count: > 0 })
                    {
                        if (!applyResult.HasError)
                        {
                            ProductionOrderInitializationHelper.MapIncludedProductsToProductionOrders(Entity, includedProductionOrderByParentAndProductKey);
                            // Declaration constraints are mapped only when no recipe declaration
                            // composition value has DeclareAsName set; All returns true when there
                            // are no settings at all.
                            if (mainLinkedProduct.RecipeDeclarationSettings.All(x => x.RecipeDeclarationCompositionValues.All(y => y.DeclareAsName == null)))
                            {
                                ProductionOrderInitializationHelper.MapIncludedProductsToProductionOrdersForDeclarationConstraints(Entity, includedProductionOrderByParentAndProductKey);
                            }
                            else
                            {
                                applyResult = new ProductionOrderApplyConstraintsFromProductResult(Entity.Id, BestmixToken.MsgBox_InvalidProductWithDeclareAsDeclarationConstraints.Name);
                            }

                            // This also runs after the DeclareAs error result is built, so that
                            // result lists orders that are deleted just below.
                            applyResult.IncludedProductionOrders = includedProductionOrderByParentAndProductKey.Values.ToList();
                        }

                        // Any error, whether from applying constraints or from the DeclareAs
                        // check, removes every included order created above by id.
                        if (applyResult.HasError)
                        {
                            List<int> ids = includedProductionOrderByParentAndProductKey.Values.Select(x => x.Id).ToList();
                            await ExecuteFunction(Domain.ApiFunctions.ApiFunction.ProductionOrderDeleteIncludedProductionOrders,
                                new ProductionOrderDeleteIncludedProductionOrdersArg(ids));
                        }
                    }
                }
            }
        }

        return FunctionResponse.Ok(applyResult);
    }
}
