/*
 * Builds the contract-stock detail rows per site for a multiblend recipe and returns them without
 * writing anything. It requires a client context, because the shared state arrives in memory as
 * the pass-through object. It reads the row arguments from JSON, works out whether a solution can
 * be shown, and hands the building to the stock rows helper together with the previous solution's
 * contract consumption values. It then sorts the rows by dimension sequence and site.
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
/// Builds material stock detail rows for Contracts - Stock - Detail per site.
///
/// SharedFunction: BUILD (no write, returns rows)
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildMaterialContractStockDetailPerSiteRows")]
public class RecipeMultiblendBuildMaterialContractStockDetailPerSiteRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Execute the function.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as the in-memory pass-through object, which is not
        // serialized, so outside a client context there would be no state to read; the call fails
        // here with this message.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            "SharedFunction RecipeMultiblendBuildMaterialContractStockDetailPerSiteRows requires RecipeMultiblendSharedState");
        
        // A direct cast, so a pass-through object of another type throws here instead of yielding
        // null.
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg>();

        Ensure.That(buildRowsArg != null,
            "SharedFunction RecipeMultiblendBuildMaterialContractStockDetailPerSiteRows requires RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg");

        // True whenever the status is not Loaded; when it is Loaded, true only if the state uses
        // the loaded results (for example, Loaded with UsesLoadedResults false gives false).
        bool solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;

        // The Contract subtype steers the shared helper to contract stock, and the consumption
        // values are nested by dimension id, then site id, then material typed id.
        RecipeMultiblendMaterialStockDetailPerSiteRowCollection result = await RecipeMultiblendBuildMaterialStockRowsHelper.BuildDetailPerSiteRows(
            BestmixStockSubType.Contract,
            BusinessServices,
            sharedState,
            Entity,
            solutionAvailable,
            buildRowsArg,
            sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId);

        // Sort by dimension sequence and site - to have the same order in main & detail rows
        if (result.IsNotNullOrEmpty())
        {
            // A null or empty result is returned as it is; otherwise a new collection is built,
            // ordered by dimension sequence and then by site.
            result = new RecipeMultiblendMaterialStockDetailPerSiteRowCollection(result
                .OrderBy(row => row.DimensionSequence).ThenBy(row => row.Site).ToList());
        }

        // The rows go back unchanged in the response; nothing is persisted.
        return FunctionResponse.Ok(result);
    }
}
