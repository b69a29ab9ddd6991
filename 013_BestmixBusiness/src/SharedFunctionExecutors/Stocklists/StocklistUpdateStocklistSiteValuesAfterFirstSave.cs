/*
 * After a stock list is first saved and has its id, writes that id onto every site's values held
 * in client-side shared state. This runs synchronously and returns a completed Ok task.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Stocklists;

namespace Bestmix.Business.SharedFunctionExecutors.Stocklists;

[ExecutesSharedFunction("StocklistUpdateStocklistSiteValuesAfterFirstSave")]
public class StocklistUpdateStocklistSiteValuesAfterFirstSave : BestmixSharedFunctionExecutor<Stocklist>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "StocklistSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, "SharedFunction StocklistUpdateStocklistSiteValuesAfterFirstSave requires StocklistSharedState");
        var sharedState = (StocklistSharedState)args.PassThroughObject;

        // Every site is stamped, changed or not, so later saves of any site carry the new stock
        // list id.
        sharedState.StocklistSiteValuesBySiteId.Values.ForEach(x => x.StocklistId = Entity.Id);

        return FunctionResponse.OkTask();
    }
}
