/*
 * Rebuilds the ingredient site overlay in the client-side shared multiblend state. Starting from
 * the first dimension, it handles that dimension alone, or, when the entity maps it, an ordered
 * list of that dimension and the ones after it. The global site overlay cache is cleared once.
 * Then, for each chosen dimension, the ingredient cache is emptied and a data helper fills the
 * overlay again for it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendUpdateAnalysisData))]
    public class RecipeMultiblendUpdateAnalysisData : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state reaches this call only as a pass-through object, which exists only
            // on the client.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,
                $"SharedFunction {nameof(RecipeMultiblendUpdateAnalysisData)} requires {nameof(RecipeMultiblendSharedState)}");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var helper = new RecipeMultiblendDimensionHelper(Entity);
            var firstDimensionId = sharedState.FirstDimensionId;

            List<int> dimensionIdsToConsider;
            // Later dimensions are included only when the first dimension has a mapped id. For
            // example, an unmapped first id 3 gives the list [3].
            if (helper.GetMappedDimensionId(firstDimensionId).HasValue)
                dimensionIdsToConsider = helper.GetOrderedListOfCurrentAndFutureDimensionIds(firstDimensionId);
            else
                dimensionIdsToConsider = new List<int> { firstDimensionId };

            // clear whole site overlay
            sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.SiteOverlayBySiteId.Clear();

            // Dimensions are handled one at a time in list order, and each one's data and overlay
            // are awaited before the next starts.
            foreach (var dimensionId in dimensionIdsToConsider)
            {
                var data = await sharedState.Dimensions.GetDimensionData(dimensionId);

                // I should NOT delete the data but clear the dictionary, since I work on a variable whose collection is
                // located inside data.DimensionFormulaRelatedData.
                data.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.Clear();

                // A new helper is built for each dimension and bound to the services, shared
                // state, that dimension's id and data, and the entity.
                var helpData = new RecipeMultiblendDataHelper(BusinessServices, sharedState, dimensionId, data,
                    Entity);

                await helpData.GetIngredientSiteOverlay();
            }

            return FunctionResponse.Ok();
        }


    }
}
