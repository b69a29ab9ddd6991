/*
 * Returns the forecast visual value of one recipe, identified by the integer argument, in the
 * current dimension of the in-process shared state. The forecast entry is looked up by the recipe
 * domain type name and the formula id. The value is null when the dimension has no forecast list
 * or no matching entry.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Norrorel.Framework.Extensions;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetRecipeForecast")]
public class RecipeMultiblendGetRecipeForecast : BestmixSharedFunctionExecutor<RecipeMultiblend>
{

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetRecipeForecast requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // The recipe id is mandatory because the lookup below searches by formula id only within
        // the recipe type.
        Ensure.NotNull(args.Int, "SharedFunction RecipeMultiblendGetRecipeForecast requires recipe id");
        int formulaId = args.Int.Value;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
        await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
        // The null-conditional operators carry a missing forecast list or an unmatched entry
        // through to a null double in the response.
        var temp = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, formulaId);
        return FunctionResponse.Ok().WithDouble(temp?.VisualValue);
    }

}
