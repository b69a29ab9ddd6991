/*
 * Builds the per-site stock detail rows for a multiblend recipe on the client, from the shared
 * state passed in as the pass-through object. The shared stock rows helper does the building,
 * using the Stock subtype and the previous solution's stock consumption values keyed by material
 * typed id, site id and dimension id. The rows are then ordered by dimension sequence and site.
 */
using System;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunctionAttribute("RecipeMultiblendBuildMaterialStockDetailPerSiteRows")]
public class RecipeMultiblendBuildMaterialStockDetailPerSiteRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialStockDetailPerSiteRows)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var arg = args.Json.FromJson<RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg>();

        Ensure.That(arg != null, $"SharedFunction {nameof(RecipeMultiblendBuildMaterialStockDetailPerSiteRows)} requires {nameof(RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg)}");
        // Same rule as the position monitor: false only when the project is Loaded and loaded
        // results are not in use.
        bool solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;

        // The argument was checked non-null above, which the null-forgiving operator relies on.
        var result = await RecipeMultiblendBuildMaterialStockRowsHelper.BuildDetailPerSiteRows(BestmixStockSubType.Stock, this.BusinessServices, sharedState, this.Entity, solutionAvailable, arg!, sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId);

        // Only a non-empty result is rewrapped in a new collection ordered by dimension sequence,
        // then by site; an empty one is returned unchanged.
        if (result.IsNotNullOrEmpty())
        {
            result = new RecipeMultiblendMaterialStockDetailPerSiteRowCollection(result.OrderBy(x => x.DimensionSequence).ThenBy(x => x.Site).ToList());
        }

        return FunctionResponse.Ok(result);
    }
}
