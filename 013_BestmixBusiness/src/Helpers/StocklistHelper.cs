/*
 * Fills a caller-owned dictionary with the stock values of a stocklist per site. The values come
 * from one GetStocklistSiteValues call and are converted into the requested unit.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Stocklists;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Bestmix.Business.Helpers;

public class StocklistHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public StocklistHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task<FunctionResponse> HydrateStocklistSiteValuesBySiteId(Stocklist stocklist, IDictionary<int, StocklistSiteValues> stocklistSiteValuesBySiteId, List<int> persistedSiteIds, int? unitId)
    {
        Ensure.NotNull(stocklist, $"{nameof(stocklist)} is required.");
        Ensure.NotNull(stocklistSiteValuesBySiteId, $"{nameof(stocklistSiteValuesBySiteId)} should have been initialized.");

        // The converter is built before the call so that each returned value can be converted in
        // the loop.
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

        // Only the sites in persistedSiteIds are requested.
        var response = await _businessServices.ExecuteFunction(ApiFunction.GetStocklistSiteValues, stocklist, new GetStocklistSiteValuesArg(stocklist.Id, persistedSiteIds));

        foreach (var siteValues in response.Result.Json.FromJson<GetStocklistSiteValuesResult>().SiteValues)
        {
            // Each value keeps its base Value. VisualValue holds the same amount converted into
            // unitId.
            siteValues.StockValues.ForEach(x =>
            {
                x.UnitId = unitId;
                x.VisualValue = unitConverter.ConvertValueFromBaseToUnit(x.Value, unitId);
            });
            // Replaces any entry already stored for the site. Sites that are not returned keep
            // their earlier entries.
            stocklistSiteValuesBySiteId[siteValues.SiteId] = siteValues;
        }

        // The raw response is returned so the caller can inspect it.
        return response;
    }
}
