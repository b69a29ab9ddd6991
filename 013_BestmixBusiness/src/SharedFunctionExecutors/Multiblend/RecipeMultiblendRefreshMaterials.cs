/*
 * Refreshes the multiblend's materials on the client. It passes the business services, the shared
 * state taken from the pass-through object and the entity to a materials helper, then awaits that
 * helper's refresh. The response carries no data.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendRefreshMaterials))]
public class RecipeMultiblendRefreshMaterials : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state is not serialized, so this can only work in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendRefreshMaterials)} requires {nameof(RecipeMultiblendSharedState)}");
        var state = (RecipeMultiblendSharedState)args.PassThroughObject;
        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, state, Entity);

        await materialsHelper.RefreshMaterials();

        return FunctionResponse.Ok();
    }
}
