/*
 * Runs the multiblend optimizer to get alternative solutions for the recipe multiblend held in the
 * in-process shared state. The state is synchronized first. The optimizer is used only when the
 * solver status check against Success reports not dirty. In every other case the response carries
 * null, including when the optimizer returns null or an empty list, so callers have one empty case
 * to test.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetMaterialAlternatvieSolutionItems")]
public class RecipeMultiblendGetMaterialAlternatvieSolutionItems : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetMaterialAlternatvieSolutionItems requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        await sharedState.SyncDataForOptimization();
        RecipeMultiblendAlternativeSolutionsResult? result = null;

        // If this check fails, the optimizer is never constructed and the result stays null.
        if (!sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Success))
        {
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);
            var temp = await optimizer.GetAlternativeSolutions();
            // An empty solution list is turned into null rather than returned as is.
            if (temp is not null && temp.RecipeMultiblendAlternativeSolutionResults.Any())
            {
                result = temp;
            }
        }
        return FunctionResponse.Ok(result);
    }

}
