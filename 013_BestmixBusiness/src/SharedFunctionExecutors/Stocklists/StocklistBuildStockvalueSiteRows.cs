/*
 * Builds the grid rows for a stocklist, with one row per stock value on the entity and one column
 * per selected site. Each row holds that ingredient's visual stock value at each site. Before the
 * rows are built, EnsureStocklistSiteValues makes sure that the client-side shared state has a
 * StocklistSiteValues entry for every selected site. Sites that are already persisted are loaded
 * through StocklistHelper. The rest get empty entries.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Stocklists;

namespace Bestmix.Business.SharedFunctionExecutors.Stocklists;

[ExecutesSharedFunction(nameof(StocklistBuildStockvalueSiteRows), false)]
public class StocklistBuildStockvalueSiteRows : BestmixSharedFunctionExecutor<Stocklist>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"{nameof(StocklistSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {nameof(StocklistBuildStockvalueSiteRows)} requires {nameof(StocklistSharedState)}");

        var sharedState = (StocklistSharedState)args.PassThroughObject;

        var result = new StocklistSiteValuesRowCollection();
        var unitId = WorkingDataSet.ConsumptionWeightUnitId;

        // This must run first, because the loop below reads each selected site's entry without a
        // null check.
        await EnsureStocklistSiteValues(sharedState, unitId);

        foreach (var stockValue in Entity.StockValues)
        {
            var item = new StocklistSiteValuesRow(stockValue);

            foreach (var siteId in sharedState.ChangeManagement.SelectedSiteIds)
            {
                // The site entry is found by the stock value's domain key. When the site has no
                // value for that ingredient, the cell gets null.
                var stockValueInSite = sharedState.StocklistSiteValuesBySiteId
                    .GetValueForKey(siteId)
                    .StockValues
                    .GetByDomainKey(stockValue.DomainKey);

                item.VisualStockValuesBySiteId.Add(
                    siteId,
                    stockValueInSite?.VisualValue);

            }

            result.Add(item);

        }

        return FunctionResponse.Ok(result);
    }

    private async Task EnsureStocklistSiteValues(StocklistSharedState sharedState, int? unitId)
    {
        // Only selected sites that are not yet in the shared state are handled. They are split by
        // whether their id is among the persisted stocklist site ids, so sites loaded earlier are
        // never reloaded or overwritten.
        var (existingSiteIds, nonExistingSiteIds) = sharedState.ChangeManagement.SelectedSiteIds
            .Except(sharedState.StocklistSiteValuesBySiteId.Keys)
            .Partition(
                existingSiteIds => sharedState.ChangeManagement.PersistedStocklistSiteIds.Contains(existingSiteIds)
            );

        if (existingSiteIds.Any())
        {
            var stocklistHelper = new StocklistHelper(BusinessServices);

            // Persisted sites are filled from stored data, converted to the given unit.
            await stocklistHelper.HydrateStocklistSiteValuesBySiteId(
                Entity,
                sharedState.StocklistSiteValuesBySiteId,
                existingSiteIds,
                unitId);
        }

        if (nonExistingSiteIds.Any())
        {
            // Sites that have never been saved get an empty StocklistSiteValues, so later lookups
            // find an entry with no stock values.
            foreach (var siteId in nonExistingSiteIds)
            {
                var stocklistSiteValues = new StocklistSiteValues
                {
                    StocklistId = Entity.Id,
                    SiteId = siteId
                };

                sharedState.StocklistSiteValuesBySiteId.Add(
                    stocklistSiteValues.SiteId,
                    stocklistSiteValues);
            }
        }
    }
}
