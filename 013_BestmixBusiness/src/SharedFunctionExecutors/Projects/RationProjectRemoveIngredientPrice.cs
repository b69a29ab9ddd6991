/*
 * Removes the price of one ration project material for one site filter. It works from a
 * client-side pass-through argument that holds the material, the site filter and whether the price
 * list is a customer list. It first copies the current price into the material's removed-prices
 * record, keyed by ingredient price site id and then customer id. It then hands the removal to the
 * standard or the customer helper. Last, it marks that material's prices as dirty on the project.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.RationProjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Projects;

[ExecutesSharedFunction("RationProjectRemoveIngredientPrice")]
public class RationProjectRemoveIngredientPrice : BestmixSharedFunctionExecutor<RationProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.NotNull(args.PassThroughObject, "SharedFunction FormulaProjectSetIngredientPrice requires FormulaProjectChangeIngredientPriceArg");
        Ensure.NotNull(Entity.IngredientPricelistId, "Ingredient price list cannot be null");

        // The pass-through object is cast directly, so an object of any other type throws
        // InvalidCastException here.
        var formulaProjectChangeIngredientPriceArg = (FormulaProjectChangeIngredientPriceArg)args.PassThroughObject;

        var formulaProjectMaterial = formulaProjectChangeIngredientPriceArg.FormulaProjectMaterial;
        var formulaSiteIdForFilter = formulaProjectChangeIngredientPriceArg.FormulaSiteIdForFilter;
        var isCustomerPricelist = formulaProjectChangeIngredientPriceArg.IsCustomerPricelist;

        var formulaProjectMaterialPrice = formulaProjectMaterial.Prices.GetValueForKey(formulaSiteIdForFilter);

        // RemovedPrices is a two-level map from site id to customer id to a saved price; the inner
        // map is created on the first removal for a site.
        if (!formulaProjectMaterial.RemovedPrices.TryGetValue(formulaProjectMaterialPrice.IngredientPriceSiteId, out var removedProjectMaterialPricesByCustomerId))
        {
            removedProjectMaterialPricesByCustomerId = new Dictionary<int?, Domain.Blobs.FormulaProjectMaterialPrice>();
            formulaProjectMaterial.RemovedPrices[formulaProjectMaterialPrice.IngredientPriceSiteId] = removedProjectMaterialPricesByCustomerId;
        }
        // TryAdd keeps the first copy, so if a price for this site and customer was already
        // recorded, that earlier clone stays. Cloning keeps the record apart from later edits to
        // the live price.
        removedProjectMaterialPricesByCustomerId.TryAdd(formulaProjectMaterialPrice.IngredientPriceCustomerId, formulaProjectMaterialPrice.Clone());

        // price (in progress) is removed from standard prices
        if (formulaProjectMaterialPrice.IngredientPriceCustomerId == -1 && isCustomerPricelist is false)
        {
            // A standard price goes to the standard helper only when the material has no customer,
            // either null or -1. A material with customer 7 goes to the customer helper instead.
            if (formulaProjectMaterial.CustomerId is null || formulaProjectMaterial.CustomerId == -1)
            {
                await new RationProjectRemoveIngredientPriceHelper(BusinessServices, Entity).RemoveIngredientPrice(formulaSiteIdForFilter, formulaProjectMaterial, formulaProjectMaterialPrice);
            }
            else
            {
                await new RationProjectRemoveCustomerIngredientPriceHelper(BusinessServices, Entity).RemoveIngredientPrice(formulaSiteIdForFilter, formulaProjectMaterial, formulaProjectMaterialPrice);
            }
        }
        else
        {
            // Customer prices, and any price when the list is a customer price list, always use
            // the customer helper.
            await new RationProjectRemoveCustomerIngredientPriceHelper(BusinessServices, Entity).RemoveIngredientPrice(formulaSiteIdForFilter, formulaProjectMaterial, formulaProjectMaterialPrice);
        }
        // MaterialTypedId and its Id must both be set, since both are dereferenced with
        // null-forgiving operators.
        Entity.MarkPricesAsDirty(formulaProjectMaterial.MaterialTypedId!.Id!);

        return FunctionResponse.Ok();
    }
}
