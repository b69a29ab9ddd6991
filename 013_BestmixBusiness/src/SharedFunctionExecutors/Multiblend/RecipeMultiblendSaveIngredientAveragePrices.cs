/*
 * Works out average ingredient prices per site for the current dimension of a recipe multiblend
 * and saves them through the RecipeMultiblendSaveAveragePrices API function. The shared state is
 * taken from the pass-through object, and the unit price id comes from the argument's integer
 * value.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendSaveIngredientAveragePrices", false)]
    public class RecipeMultiblendSaveIngredientAveragePrices : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimension = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            var unitPriceId = args.Int.Value;
            // The averages come from the entity and the current dimension's data only, so other
            // dimensions are not included.
            var averagePricesPerSite = MultiblendAveragePricesHelper.CalculateAveragePricesPerSite(Entity, dimension);
            await ExecuteFunction(ApiFunction.RecipeMultiblendSaveAveragePrices, Entity, new RecipeMultiblendSaveAveragePricesArg(averagePricesPerSite, unitPriceId));
            return FunctionResponse.Ok();
        }
    }
}
