/*
 * Builds the stock overview rows of a multiblend recipe for the Stock sub-type on the client,
 * using the shared multiblend state carried in PassThroughObject and an argument deserialized from
 * the call's JSON. All row logic sits in the shared helper; this executor only checks the context
 * and inputs and returns the helper's result unchanged, with no sorting.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendBuildMaterialStockOverviewRows")]
    public class RecipeMultiblendBuildMaterialStockOverviewRows : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Multiblend.RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(
                BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState must remain client side; PassThroughObject is NOT serialized over the wire"
            );
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildMaterialStockOverviewRows requires RecipeMultiblendSharedState");

            // The argument is deserialized and checked before the shared state is cast, so a
            // missing argument is reported even when the pass-through object is valid.
            var functionArg = args.Json.FromJson<RecipeMultiblendBuildMaterialStockRowsArg>();
            Ensure.That(functionArg != null, "SharedFunction RecipeMultiblendBuildMaterialStockOverviewRows requires RecipeMultiblendBuildMaterialStockRowsArg");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            // Unlike the detail-transfer executor, the rows are returned in whatever order the
            // helper produces them.
            return FunctionResponse.Ok(
                await RecipeMultiblendBuildMaterialStockRowsHelper.BuildOverviewRows(
                    BestmixStockSubType.Stock,
                    BusinessServices,
                    sharedState,
                    Entity,
                    functionArg
                )
            );
        }
    }
}
