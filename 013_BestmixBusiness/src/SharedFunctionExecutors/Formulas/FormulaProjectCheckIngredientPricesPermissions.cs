/*
 * Finds the ingredients whose changed or removed material prices in a formula project are not
 * permitted, and returns their ids. Changed and removed prices are merged into one set of
 * ChangedPriceData, each carrying the ingredient id, the price's site id and its customer id. That
 * set and the project's price list id go to IngredientPricePermissions, which is queried for
 * refused ingredients from the base, customer and site levels. With no price changes, the method
 * returns OK at once without building the permission helper.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Ingredients;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaProjectCheckIngredientPricesPermissions")]
public class FormulaProjectCheckIngredientPricesPermissions : BestmixSharedFunctionExecutor<FormulaProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var changedPrices = Entity.Materials.ChangedPrices();
        var removedPrices = Entity.Materials.RemovedPrices();
        if (!changedPrices.Any() && !removedPrices.Any())
        {
            return FunctionResponse.OkTask();
        }

        // A price with no customer id is passed with customer id -1. PriceData is a fresh empty
        // instance, and the ingredient id is set from the material's typed id.
        var changePriceData = changedPrices.Union(removedPrices).Select(x => new ChangedPriceData(new PriceData(), x.FormulaProjectMaterialPrice.IngredientPriceSiteId, x.FormulaProjectMaterialPrice.IngredientPriceCustomerId ?? -1) { IngredientId = x.MaterialTypedId.Id }).ToHashSet();

        var ingredientPricePermissions = new IngredientPricePermissions(BusinessServices, changePriceData, Entity.IngredientPricelistId);

        var notAllowedIngredientIds = new HashSet<int>();
        // The three results are collected into one HashSet, so an ingredient refused at more than
        // one level is reported once.
        notAllowedIngredientIds.AddRange(ingredientPricePermissions.GetNotAllowedIngredientIdsFromBase());
        notAllowedIngredientIds.AddRange(ingredientPricePermissions.GetNotAllowedIngredientIdsFromCustomers());
        notAllowedIngredientIds.AddRange(ingredientPricePermissions.GetNotAllowedIngredientIdsFromSites());

        if (!notAllowedIngredientIds.Any())
        {
            return FunctionResponse.OkTask();
        }

        // A payload is attached only when some ingredient is refused; otherwise the response is OK
        // with no payload.
        return FunctionResponse.OkTask(new List<int>(notAllowedIngredientIds));
    }
}
