/*
 * Chooses which product version a production order uses from the candidate versions passed in,
 * based on the order's production date and each version's validity window. The date is stored on
 * the order first. Then one of two shared functions finishes the job: a version-setting call with
 * a concrete id and evaporation factor, or an active-product call that receives the whole
 * candidate list when dates cannot decide. An application setting decides whether an order dated
 * before every version's start gets no product or falls back to the active product.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetProductUsingValidityDates))]
public class ProductionOrderSetProductUsingValidityDates : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        ProductionOrderSetProductUsingValidityDatesArg arguments = args.Json.FromJson<ProductionOrderSetProductUsingValidityDatesArg>();
        var productsFromMaster = arguments.ProductsFromMaster;
        DateTime? productionDate = arguments.ProductionDate;

        int selectedProductId = 0;
        double selectedProductEvaporationFactor = 1;
        // Stored before any branch returns, so the order keeps the date even when no version is
        // chosen; FindValidProduct also reads the date back from the entity.
        Entity.ProductionDate = productionDate;
        if (productsFromMaster.IsNullOrEmpty())
        {
            // With no candidates the product is cleared: id 0 and a neutral evaporation factor of
            // 1.
            await SetProductVersion(selectedProductId, selectedProductEvaporationFactor);
            return FunctionResponse.Ok();
        }
        // Without a production date, or with any version lacking a start date, validity cannot be
        // compared, so the choice is delegated with the full candidate list.
        if (productionDate == null || productsFromMaster.Any(product => product.ValidFrom == null))
        {
            await SetActiveProduct(productsFromMaster);
            return FunctionResponse.Ok();
        }

        // ValidFrom is inclusive: an order dated exactly on a version's start date counts that
        // version as started.
        List<ListProduct> validProducts = productsFromMaster.Where(product => productionDate >= product.ValidFrom).ToList();

        if (validProducts.Any())
        {
            // ValidTill is exclusive and a null ValidTill means open-ended, so such a version stays
            // a candidate; if none remains the id becomes 0.
            List<ListProduct> validTillProducts = validProducts.Where(product => product.ValidTill == null || productionDate < product.ValidTill).ToList();
            ListProduct validProduct = FindValidProduct(validTillProducts);
            selectedProductId = validProduct?.Id ?? 0;
            selectedProductEvaporationFactor = validProduct?.FormulaEvaporationFactor ?? 1;
            await SetProductVersion(selectedProductId, selectedProductEvaporationFactor);
            return FunctionResponse.Ok();
        }
        else if (ApplicationSettings.ProcisionOnlyAllowValidProductVersions)
        {
            // No version has started yet and only valid versions are allowed, so the product is
            // cleared instead of falling back to the active product.
            await SetProductVersion(selectedProductId, selectedProductEvaporationFactor);
            return FunctionResponse.Ok();
        }
        await SetActiveProduct(productsFromMaster);

        return FunctionResponse.Ok();
    }

    private Task<FunctionResponse> SetActiveProduct(List<ListProduct> productsFromMaster)
    {
        return ExecuteSharedFunction(SharedFunction.ProductionOrderSetActiveProduct, Entity, new FunctionArgument()
        {
            Json = productsFromMaster.ToJson()
        });
    }

    private Task<FunctionResponse> SetProductVersion(int selectedProductId, double selectedProductEvaporationFactor)
    {
        return ExecuteSharedFunction(SharedFunction.ProductionOrderSetProductVersion, Entity, new ProductionOrderSetProductVersionArg(selectedProductId, selectedProductEvaporationFactor));
    }

    private ListProduct FindValidProduct(List<ListProduct> products)
    {
        ListProduct resultProduct = null;
        if (products.Any())
        {
            // Every candidate started on or before the production date, so the smallest distance
            // picks the latest start. For an order on 10 March with versions starting 1 January
            // and 1 March, the 1 March version wins. When start dates are equal, MinBy keeps the
            // first in list order. The earlier null checks mean both Value reads have dates.
            resultProduct = products.MinBy(product => Math.Abs(product.ValidFrom.Value.Ticks - Entity.ProductionDate.Value.Ticks));
        }

        return resultProduct;
    }
}
