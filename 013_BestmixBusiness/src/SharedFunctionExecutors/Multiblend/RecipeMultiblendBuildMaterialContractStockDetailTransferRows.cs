/*
 * Builds the contract-stock detail transfer rows for a multiblend recipe and returns them without
 * writing anything. The checks match those of the per-site variant: a client context, the shared
 * state as the pass-through object, and a JSON argument that must parse. The helper here takes no
 * solution-availability flag and no previous-solution consumption data. The rows are sorted by
 * dimension sequence and site before they are returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Business.Helpers.Multiblend;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds material stock detail rows for Contracts - Stock - Detail transfer rows.
///
/// SharedFunction: BUILD (no write, returns rows)
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildMaterialContractStockDetailTransferRows")]
public class RecipeMultiblendBuildMaterialContractStockDetailTransferRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Execute the function.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state is passed in memory and never serialized, so this call fails unless it
        // runs in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            "SharedFunction RecipeMultiblendBuildMaterialContractStockDetailTransferRows requires RecipeMultiblendSharedState");
        
        // A direct cast, which throws if the pass-through object is not a
        // RecipeMultiblendSharedState.
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        RecipeMultiblendBuildMaterialStockDetailTransferRowsArg buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialStockDetailTransferRowsArg>();

        Ensure.That(buildRowsArg != null,
            "SharedFunction RecipeMultiblendBuildMaterialContractStockDetailTransferRows requires RecipeMultiblendBuildMaterialStockDetailTransferRowsArg");

        // Unlike the per-site builder, this call gets neither a solution-availability flag nor
        // previous-solution consumption values.
        RecipeMultiblendMaterialStockDetailTransferRowCollection result = await RecipeMultiblendBuildMaterialStockRowsHelper.BuildDetailTransferRows(
            BestmixStockSubType.Contract,
            BusinessServices,
            sharedState,
            Entity,
            buildRowsArg);

        // Sort by dimension sequence and site - to have the same order in main & detail rows
        if (result.IsNotNullOrEmpty())
        {
            // Rows are ordered by DimensionSequence and then by Site, and a null or empty result
            // skips this step.
            result = new RecipeMultiblendMaterialStockDetailTransferRowCollection(result
                .OrderBy(row => row.DimensionSequence).ThenBy(row => row.Site).ToList());
        }

        // The sorted rows are returned as they are; nothing is written.
        return FunctionResponse.Ok(result);
    }
}
