/*
 * Copies the entity's ingredient pricelist id into the data of the current dimension. That data is
 * held in the client-side shared multiblend state, which arrives as the pass-through object.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendUpdateIngredientPricelistForDimension))]
    public class RecipeMultiblendUpdateIngredientPricelistForDimension : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // This is refused outside a client context, because the shared state only travels as a
            // pass-through object there.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,
                $"SharedFunction {nameof(RecipeMultiblendUpdateIngredientPricelistForDimension)} requires {nameof(RecipeMultiblendSharedState)}");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var dimension = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
            // A null pricelist id on the entity is stored as 0 in the dimension data.
            dimension.IngredientPricelistId = Entity.IngredientPricelistId ?? 0;

            return FunctionResponse.Ok();
        }
    }
}
