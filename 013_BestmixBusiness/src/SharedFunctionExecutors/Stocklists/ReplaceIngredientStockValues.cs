/*
 * Applies a grid replace operation to the stock values of chosen ingredients at one site of a
 * stocklist. The work happens in the client-side StocklistSharedState passed in as the
 * pass-through object, not on the stocklist entity. For each ingredient, the new visual value
 * comes from GridValueReplaceLogicHelper. That value is then stored in base units, using the
 * working data set's consumption weight unit. The site is then marked as changed. The response
 * maps each ingredient id to its new visual value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Stocklists;
using Bestmix.Domain.FunctionArguments.Stocklists;

namespace Bestmix.Business.SharedFunctionExecutors.Stocklists;

[ExecutesSharedFunction(nameof(ReplaceIngredientStockValues), false)]
public class ReplaceIngredientStockValues : BestmixSharedFunctionExecutor<Stocklist>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as an in-memory pass-through object, so the function
        // refuses to run outside a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"{nameof(StocklistSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {nameof(ReplaceIngredientStockValues)} requires {nameof(StocklistSharedState)}");

        var sharedState = (StocklistSharedState)args.PassThroughObject;

        var replaceArg = args.Json.FromJson<ReplaceIngredientStockValuesArg>();
        Ensure.NotNull(replaceArg, "ReplaceIngredientStockValuesArg is required.");

        RequireCondition(replaceArg.IngredientIds is not null, $"IngredientIds cannot be null");
        RequireCondition(replaceArg.IngredientIds.Count > 0, $"IngredientIds must contain at least one item.");

        // The site's values must already be loaded in the shared state, for example by
        // StocklistBuildStockvalueSiteRows; otherwise the function fails here.
        var stocklistSiteValues = sharedState.StocklistSiteValuesBySiteId.GetValueForKey(replaceArg.SiteId);
        RequireCondition(stocklistSiteValues is not null,
            $"{nameof(StocklistSiteValues)} should have been initialized for site with id {replaceArg.SiteId}");

        var result = new Dictionary<int, double?>();
        var unitId = WorkingDataSet.ConsumptionWeightUnitId;
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        foreach (var ingredientId in replaceArg.IngredientIds)
        {
            // Stock values are keyed by the ingredient id in its string form.
            var stockvalue = stocklistSiteValues
                .StockValues
                .GetByDomainKey(ingredientId.ToString());

            // An ingredient with no stock value at this site gets a new entry, so the replace can
            // still start from an empty old value.
            if (stockvalue is null)
            {
                stockvalue = new StockValue
                {
                    IngredientId = ingredientId
                };
                stocklistSiteValues.StockValues.Add(stockvalue);
            }

            var newValue = GridValueReplaceLogicHelper.Replace(
                stockvalue.VisualValue, // OldValue
                replaceArg.SelectedReplaceOptionName,
                replaceArg.NumericDoubleInput,
                replaceArg.NumericDoubleOldValue
            );

            stockvalue.VisualValue = newValue;
            // VisualValue keeps the number in the consumption weight unit, while Value holds the
            // same amount converted to base.
            stockvalue.Value = unitConverter.ConvertValueFromUnitToBase(newValue, unitId)!;
            stockvalue.UnitId = unitId;


            // If an ingredient id appears twice in the argument, Dictionary.Add throws here, after
            // the first occurrence has already been changed.
            result.Add(ingredientId, newValue);
        }

        // Recording the site id lets later steps know which site values were edited.
        sharedState.ChangeManagement.ChangedStocklistSiteIds.Add(replaceArg.SiteId);

        return FunctionResponse.Ok(result);
    }
}
