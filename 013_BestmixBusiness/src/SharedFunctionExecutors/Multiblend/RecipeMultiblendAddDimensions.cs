/*
 * Appends the dimension ids from the argument to the recipe's dimension selections, tagged as the
 * Dimension domain type, and sets that type on the collection.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendAddDimensions))]
    public class RecipeMultiblendAddDimensions : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Nothing here is asynchronous, so this await only gives the async override a
            // completed task.
            await Task.CompletedTask;
            var dimensionIds = args.IntListNonNullable;
            var idType = BestmixDomainType.Dimension;
            Entity.DimensionSelections.AddIdsToEntityIdWithSequenceCollection(dimensionIds, idType);
            Entity.DimensionSelections.SetDomainType(idType);
            return FunctionResponse.Ok();
        }
    }
}
