/*
 * Builds the contract-stock overview rows for a multiblend recipe and returns them without writing
 * anything. After the same client-context and pass-through checks, it parses the JSON argument and
 * delegates to the stock rows helper with the Contract subtype. Unlike the detail builders, it
 * applies no sorting of its own.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Business.Helpers.Multiblend;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds material stock rows for Contract Stock Overview.
///
/// SharedFunction: BUILD (no write, returns rows)
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildMaterialContractStockOverviewRows")]
public class RecipeMultiblendBuildMaterialContractStockOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Execute the function.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state is passed only in memory, so this guard keeps the call client side.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "RecipeMultiblendSharedState must remain client side; PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            "SharedFunction RecipeMultiblendBuildMaterialContractStockOverviewRows requires RecipeMultiblendSharedState");

        // The argument is parsed and checked before the shared state is cast, so a missing
        // argument fails before the cast is reached.
        RecipeMultiblendBuildMaterialStockRowsArg buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialStockRowsArg>();

        Ensure.That(buildRowsArg != null,
            "SharedFunction RecipeMultiblendBuildMaterialContractStockOverviewRows requires RecipeMultiblendBuildMaterialStockRowsArg");

        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        // The rows are returned in whatever order the helper produces, with no sort by dimension
        // or site.
        var rows = await RecipeMultiblendBuildMaterialStockRowsHelper.BuildOverviewRows(
            BestmixStockSubType.Contract,
            BusinessServices,
            sharedState,
            Entity,
            buildRowsArg);

        return FunctionResponse.Ok(rows);
    }
}
