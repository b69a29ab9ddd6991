/*
 * Applies forecast values from overview rows to the current dimension of the client-side shared
 * state. Each row's forecast is found or created by recipe id, stored both as entered and
 * converted to the base unit, and kept once in the dimension's list of changed values. The
 * deserialized rows are returned in the response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Business.Calculation;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetRecipeForecasts))]
public class RecipeMultiblendSetRecipeForecasts : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetRecipeForecasts requires RecipeMultiblendSharedState");
        
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var rows = args.Json.FromJson<List<RecipeMultiblendRecipeOverviewRow>>();
        var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
        var unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);

        foreach (var row in rows)
        {
            var key = new ForecastValue {
                FormulaTypeName = BestmixDomainType.Recipe.Name,
                FormulaId = row.Id
            };
            // When no forecast exists, this key object itself is added to the list, so it is
            // marked new first.
            key.MarkAsNew();
            var forecast = dimensionData.ForecastList.ForecastValues.Find(key.FormulaTypeName, key.FormulaId);
            if (forecast == null)
            {
                dimensionData.ForecastList.ForecastValues.Add(forecast = key);
            }
            forecast.VisualValue = row.Forecast;
            // VisualValue keeps the number as given in the unit system, while Value holds it
            // converted to the base unit by the converter built above.
            forecast.Value = unitConverter.ConvertValueFromUnitSystemToBase(row.Forecast);
            // Removing by domain key before adding keeps a single changed entry per forecast, even
            // when the same recipe appears again.
            dimensionData.ChangedForecastValues.RemoveByDomainKey(forecast.DomainKey);
            dimensionData.ChangedForecastValues.Add(forecast);
        }
        return FunctionResponse.Ok(rows);
    }
}
