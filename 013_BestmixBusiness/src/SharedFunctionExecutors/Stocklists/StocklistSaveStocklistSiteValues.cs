/*
 * Works on client-side state that StocklistSetStocklistSiteValue fills and marks as changed. Each
 * changed site's values are saved as a separate entity, stamped with this stock list's id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Stocklists;
using Bestmix.Domain.FunctionArguments.Stocklists;

namespace Bestmix.Business.SharedFunctionExecutors.Stocklists;

/// <summary>
/// Saves the stock values of the sites whose stocks were changed since the last save.
/// </summary>
[ExecutesSharedFunction("StocklistSaveStocklistSiteValues")]
public class StocklistSaveStocklistSiteValues : BestmixSharedFunctionExecutor<Stocklist>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "StocklistSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, "SharedFunction StocklistSaveStocklistSiteValues requires StocklistSharedState");
        var sharedState = (StocklistSharedState)args.PassThroughObject;

        // ToList copies the ids, because the loop removes entries from the same collection it
        // would otherwise be enumerating.
        foreach (var siteId in sharedState.ChangeManagement.ChangedStocklistSiteIds.ToList())
        {
            var siteValues = sharedState.StocklistSiteValuesBySiteId.GetValueForKey(siteId);
            if (siteValues == null)
            {
                // A changed site with no values is skipped and stays in the changed set.
                continue;
            }

            // Stamping the id before each save links the site values to this stock list, including
            // one that has only just got its id.
            siteValues.StocklistId = Entity.Id;
            var response = await ExecuteFunction(NorrorelApiFunction.SaveEntityWithoutWorkingCopy, siteValues, new FunctionArgument { Json = siteValues.ToJson() });
            if (!response.Success)
            {
                // The first failure stops the loop. Sites saved before it are already moved to
                // persisted, while the failed site and later ones stay changed, so a retry saves
                // only those.
                return response;
            }

            // A saved site is persisted and no longer changed, so a later save skips it.
            sharedState.ChangeManagement.PersistedStocklistSiteIds.Add(siteId);
            sharedState.ChangeManagement.ChangedStocklistSiteIds.Remove(siteId);
        }

        return FunctionResponse.Ok();
    }
}
