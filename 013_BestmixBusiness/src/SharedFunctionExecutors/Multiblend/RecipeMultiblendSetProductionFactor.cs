/*
 * Stores a percentage argument as the multiblend's production factor, then runs the shared
 * function that visualizes it.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;

using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.SharedFunctions;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetProductionFactor))]

public class RecipeMultiblendSetProductionFactor : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A percentage becomes a fraction, e.g. 150 gives 1.5; a missing value resets the factor
        // to 1.
        Entity.ProductionFactor = args.Double.HasValue ? (args.Double.Value / 100d) : 1d;

        await ExecuteSharedFunction(SharedFunction.RecipeMultiblendVisualizeProductionFactor);

        return FunctionResponse.Ok();
    }
}
