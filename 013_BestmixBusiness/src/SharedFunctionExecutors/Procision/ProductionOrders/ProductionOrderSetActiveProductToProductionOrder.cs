/*
 * Looks up the currently active product for the production order's product master and, when one
 * exists, loads that product version onto the order and then applies constraints taken from it.
 * The product's evaporation factor from the list-object cache is passed along with the version.
 * The constraint step runs only after the version step, so it reads the entity as that step left
 * it. The response always carries a result object, whose ActiveProductExists flag and
 * ApplyConstraintsResult report how far the process got.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Extensions;

using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.ApiInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetActiveProductToProductionOrder))]
public class ProductionOrderSetActiveProductToProductionOrder : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Refuses orders that already have an IngoingQuantity, so the caller must clear it before
        // switching the product.
        Ensure.That(!Entity.IngoingQuantity.HasValue, "POs with no linked product can not have an IngoingQuantity.");
        // args.Bool says whether the product composition is used as constraints; its .Value is
        // read further down.
        Ensure.NotNull(args.Bool, "ProductionOrderSetActiveProductToProductionOrder requires UseProductCompositionAsConstraints");

        var result = new ProductionOrderSetActiveProductToProductionOrderResult
        {
            ActiveProductExists = false,
            ApplyConstraintsResult = null,
        };

        // Procision needs to request an update of composition values to currently valid product

        FunctionResponse activeProductIdResponse = await ExecuteFunction(
            ApiFunction.GetActiveProductIdByMasterId,
            new Product(),
            new FunctionArgument().WithInt(Entity.ProductMasterId));

        // The response JSON is expected to be a bare integer id. If it does not parse, the default
        // result is returned, with ActiveProductExists false and no constraints applied.
        if (int.TryParse(activeProductIdResponse.Result.Json, out var productId))
        {
            var product = BusinessServices.ListObjectCache.Get<ListProduct>(productId);

            // A product missing from the cache, or one without a FormulaEvaporationFactor, falls
            // back to an evaporation factor of 1.0.
            var productVersionLoadArg = new ProductionOrderSetProductVersionArg(productId, product?.FormulaEvaporationFactor ?? 1.0);
            await ExecuteSharedFunction(SharedFunction.ProductionOrderSetProductVersion, Entity, productVersionLoadArg);
            result.ActiveProductExists = true;

            List<int> initialMaterialIdsToLoad = null; // constraints will use all materials

            var applyConstraintsArg = new ProductionOrderApplyConstraintsFromProductArg(
                Entity.ProductId,
                args.Bool.Value,
                initialMaterialIdsToLoad);
            activeProductIdResponse = await ExecuteSharedFunction(
                SharedFunction.ProductionOrderApplyConstraintsFromProduct,
                Entity,
                applyConstraintsArg);

            // The JSON returned by the constraints call is deserialized into the result that goes
            // back to the caller.
            result.ApplyConstraintsResult = activeProductIdResponse.Result.Json.FromJson<ProductionOrderApplyConstraintsFromProductResult>();
        }

        return FunctionResponse.Ok(result);
    }
}
