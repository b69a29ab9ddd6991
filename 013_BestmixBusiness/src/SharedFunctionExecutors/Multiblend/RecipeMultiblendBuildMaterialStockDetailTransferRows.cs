/*
 * Builds the stock detail-transfer rows of a multiblend recipe for the Stock sub-type and returns
 * them sorted for display. It runs only on the client because it reads the shared multiblend state
 * passed in the call's PassThroughObject, and it reads its remaining options from the call's JSON
 * argument. Row building is left to the shared helper; this executor only validates its inputs and
 * orders the result.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendBuildMaterialStockDetailTransferRows")]
    public class RecipeMultiblendBuildMaterialStockDetailTransferRows : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Multiblend.RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // PassThroughObject is never serialized, so on a server context the shared state would
            // be missing; this check fails early with a clear message.
            Ensure.That(
                BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire"
            );
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildMaterialStockDetailTransferRows requires RecipeMultiblendSharedState");

            // A direct cast, so a pass-through object of another type throws InvalidCastException
            // here instead of failing later.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var functionArg = args.Json.FromJson<RecipeMultiblendBuildMaterialStockDetailTransferRowsArg>();
            Ensure.That(functionArg != null, "SharedFunction RecipeMultiblendBuildMaterialStockDetailTransferRows requires RecipeMultiblendBuildMaterialStockDetailTransferRowsArg");

            var productStockDetailTransferRows =
                await RecipeMultiblendBuildMaterialStockRowsHelper.BuildDetailTransferRows(
                    BestmixStockSubType.Stock,
                    BusinessServices,
                    sharedState,
                    Entity,
                    functionArg
                );

            // A null or empty result is returned as it is; otherwise rows are ordered by
            // DimensionSequence and then by Site, and the sorted list is wrapped in a new
            // collection.
            if(productStockDetailTransferRows.IsNotNullOrEmpty())
            {
                productStockDetailTransferRows = new RecipeMultiblendMaterialStockDetailTransferRowCollection(
                    productStockDetailTransferRows
                        .OrderBy(row => row.DimensionSequence)
                        .ThenBy(row => row.Site)
                        .ToList()
                );
            }

            return FunctionResponse.Ok(productStockDetailTransferRows);
        }
    }
}
