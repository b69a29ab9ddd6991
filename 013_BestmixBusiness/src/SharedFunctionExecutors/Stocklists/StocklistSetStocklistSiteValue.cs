/*
 * Records one stock value the user entered for one ingredient at one site, in client-side shared
 * state. It finds the site's values, then finds the ingredient's stock value or adds a new one. It
 * stores the shown value, the value converted from the consumption weight unit to base, and that
 * unit. It then marks the site as changed so that StocklistSaveStocklistSiteValues will save it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Stocklists;
using Bestmix.Domain.FunctionArguments.Stocklists;

namespace Bestmix.Business.SharedFunctionExecutors.Stocklists;

[ExecutesSharedFunction("StocklistSetStocklistSiteValue")]
public class StocklistSetStocklistSiteValue : BestmixSharedFunctionExecutor<Stocklist>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "StocklistSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, "SharedFunction StocklistSetStocklistSiteValue requires StocklistSharedState");
        var sharedState = (StocklistSharedState) args.PassThroughObject;
        var setValueArg = args.Json.FromJson<StocklistSetStocklistSiteValueArg>();
        Ensure.NotNull(setValueArg, "StocklistSetStocklistSiteValueArg is required.");

        var unitId = WorkingDataSet.ConsumptionWeightUnitId;
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

        var siteValues = sharedState.StocklistSiteValuesBySiteId.GetValueForKey(setValueArg.SiteId);
        // Stock values are found by domain key, here the ingredient id as a string, so ingredient
        // 42 is looked up as "42".
        var ingredientPicked = siteValues.StockValues.GetByDomainKey(setValueArg.IngredientId.ToString());
        if (ingredientPicked == null)
        {
            ingredientPicked = new StockValue { IngredientId = setValueArg.IngredientId };
            siteValues.StockValues.Add(ingredientPicked);
        }
        ingredientPicked.VisualValue = setValueArg.VisualValue;
        // Value holds the base-unit amount for calculation, while VisualValue keeps the number
        // exactly as entered for display.
        ingredientPicked.Value = unitConverter.ConvertValueFromUnitToBase(setValueArg.VisualValue, unitId);
        ingredientPicked.UnitId = unitId;
        sharedState.ChangeManagement.ChangedStocklistSiteIds.Add(setValueArg.SiteId);

        return FunctionResponse.Ok();
    }
}
