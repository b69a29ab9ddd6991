/*
 * Builds ingredient price entries for a batch of formulas from ingredient pricelists, and holds
 * two small helpers for subformula pricelists and overlay prices on includes.
 * UpdatePriceDataFromIngredientPricelist makes three passes over the same formula list. The first
 * collects calculation data per formula, the second resolves pricelists and groups them by site
 * and customer, and the third applies site and customer overlays and appends PriceData entries to
 * each formula's Prices. Dictionaries keyed by the formula's typed id carry state between the
 * passes. Pricelists and overlays come from API functions, or from preloaded batch post-processing
 * data when that is passed in.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculatePricesHelper
{
    /// <summary>
    /// When ingredientPricelistData is null, pricelists and overlays are fetched through API
    /// functions; otherwise its preloaded dictionaries are used. Dictionary.Add throws if two
    /// formulas in mainFormulas share a typed id.
    /// </summary>
    private async Task UpdatePriceDataFromIngredientPricelist(List<Formula> mainFormulas,
        bool removeObsoletePrices, BatchPostProcessingIngredientPricelistData? ingredientPricelistData = null)
    {
        // Declared with using var, so the timer is disposed at method exit and covers the whole
        // method, early return included.
        using var trackingTimer = new StopWatchTimer(nameof(UpdatePriceDataFromIngredientPricelist));

        var ingredientPriceCalculator = new IngredientPriceCalculator();

        // Only formulas with at least one calculation entry that has ingredient ids get a key
        // here, and the later passes skip formulas that have no key.
        var calculationDataByFormula = new Dictionary<NorrorelTypedId, List<PriceListCalculationData>>();
        var calculationResultsByFormula = new Dictionary<NorrorelTypedId, List<PriceListCalculationResult>>();

        var priceListsByFormulaThenSite = new Dictionary<NorrorelTypedId, List<IGrouping<int, PriceListWithIngredientIds>>>();
        var priceListsByFormulaThenCustomer = new Dictionary<NorrorelTypedId, List<IGrouping<int, PriceListWithIngredientIds>>>();

        // Must run before the product filter below, which reads IngredientPricelistId.
        await SetPricelistFromSource(mainFormulas);

        // Distinct keeps repeated pricelist ids out of the cache request, so two products sharing
        // pricelist 5 request it once.
        var ingredientPricelistIdsOfProducts = mainFormulas.OfType<Product>()
            .Where(x => x.IsPostProcessed && x.IngredientPricelistId.HasValue)
            .Select(x => x.IngredientPricelistId!.Value)
            .Distinct()
            .ToList();

        // Skips the cache call when no post-processed product has a pricelist.
        if (ingredientPricelistIdsOfProducts.Any())
        {
            await _businessServices.ListObjectCache.CacheListObjects<ListIngredientPricelist>(ingredientPricelistIdsOfProducts);
        }

        foreach (var formula in mainFormulas)
        {
            // Both collections are created if null, because later steps read and append to them.
            formula.Prices ??= [];
            formula.RemovedPrices ??= [];

            var pricelistCalculationDatas = CollectPriceListCalculationData(formula, removeObsoletePrices);
            // Buffered prices are applied to every collected entry, before entries without
            // ingredients are filtered out.
            await ApplyPossibleBufferedPrices(pricelistCalculationDatas, formula.Prices);

            // Entries with null or empty IngredientIds cannot produce prices and are dropped.
            var calculationData = pricelistCalculationDatas.Where(x => x.IngredientIds != null && x.IngredientIds.Any()).ToList();

            if (calculationData.Any())
            {
                calculationDataByFormula.Add(formula.GetTypedId(), calculationData);
            }
        }

        // No formula has ingredients to price, so no pricelist or overlay request is made.
        if (!calculationDataByFormula.Any())
        {
            return;
        }

        // The HashSets merge ids across all formulas, so one request serves the whole batch.
        var priceListIds = calculationDataByFormula.Values.SelectMany(x => x)
            .Select(x => x.PriceListId)
            .ToHashSet();

        var allIngredientIds = calculationDataByFormula.Values.SelectMany(x => x)
            .SelectMany(x => x.IngredientIds)
            .ToHashSet();

        var priceListsById = new Dictionary<int, IngredientPricelist>();
        // ToDictionary throws if the response holds two pricelists with the same Id.
        if (ingredientPricelistData == null)
        {
            var functionResponse = await _businessServices.ExecuteFunction(
                    ApiFunction.GetPriceListsForPriceDataCreation,
                    new IngredientPricelist(),
                    new FormulaGetPricelistsForIngredientsArg(allIngredientIds, priceListIds));

            priceListsById =
                functionResponse.Result.Json.FromJson<List<IngredientPricelist>>()!.ToDictionary(x => x.Id);
        }
        else
        {
            priceListsById = ingredientPricelistData.IngredientPricelistById;
        }

        var hierarchyHelper = await GetHierarchyHelper();

        // Both sets are filled across all formulas in the loop below and then sent in a single
        // overlay request.
        var referencedSiteIds = new HashSet<int>();
        var referencedCustomerIds = new HashSet<int>();

        foreach (var formula in mainFormulas)
        {
            var formulaTypedId = formula.GetTypedId();
            if (!calculationDataByFormula.TryGetValue(formulaTypedId, out var formulaRelatedCalculationData))
            {
                continue;
            }

            // Resolves each calculation entry against the loaded pricelists and the formula's
            // removed prices.
            var calculationResults = ingredientPriceCalculator.CollectPriceListCalculationResults(
                formulaRelatedCalculationData, priceListsById, formula.RemovedPrices);

            calculationResultsByFormula.Add(formulaTypedId, calculationResults);

            var siteLists = new List<IGrouping<int, PriceListWithIngredientIds>>();
            var customerLists = new List<IGrouping<int, PriceListWithIngredientIds>>();
            ingredientPriceCalculator.CollectPriceListsBySiteAndCustomer(calculationResults, siteLists,
                referencedSiteIds, hierarchyHelper, customerLists, referencedCustomerIds);

            priceListsByFormulaThenSite.Add(formulaTypedId, siteLists);
            priceListsByFormulaThenCustomer.Add(formulaTypedId, customerLists);
        }

        Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>>? siteOverlaysBySiteAndPriceListId = null;
        Dictionary<int, Dictionary<int, IngredientPricelistCustomerOverlay>>? customerOverlaysByCustomerAndPriceListId = null;

        // The task is created before the Lazy, so the overlay request runs alongside the
        // ingredient caching and converter setup below. The Lazy holds that one task, and the
        // deserialization runs the first time Value is read.
        var formulaGetPricelistOverlaysData = new Lazy<Task<FormulaGetPricelistOverlaysData>>();

        if (ingredientPricelistData == null)
        {
            var functionResponseTask = _businessServices.ExecuteFunction(
                    ApiFunction.FormulaGetPricelistOverlays,
                    new Recipe(),
                    new FormulaGetPricelistOverlaysArg(priceListIds.ToList(), referencedSiteIds.ToList(),
                        referencedCustomerIds.ToList()));

            formulaGetPricelistOverlaysData = new(async () =>
                (await functionResponseTask).Result.Json.FromJson<FormulaGetPricelistOverlaysData>()!);
        }
        else
        {
            siteOverlaysBySiteAndPriceListId = ingredientPricelistData.SiteOverlaysByPriceListIdBySiteId;
            customerOverlaysByCustomerAndPriceListId = ingredientPricelistData.CustomerOverlaysByPriceListIdByCustomerId;
        }


        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>(allIngredientIds);
        var ingredients = _businessServices.ListObjectCache.Get<ListIngredient>(allIngredientIds);

        var applicationSettings = _businessServices.ApplicationSettings;
        var useFixedCosts = applicationSettings.UseFixedCosts;
        var priceConverter = await GetPriceConverter();

        foreach (var formula in mainFormulas)
        {
            var formulaTypedId = formula.GetTypedId();

            // formulaRelatedCalculationData stays null for formulas that had no ingredient ids,
            // and the check below then skips them.
            calculationDataByFormula.TryGetValue(formulaTypedId, out var formulaRelatedCalculationData);

            var ingredientIdsOfFormula = new List<int>();
            if (formulaRelatedCalculationData != null)
            {
                ingredientIdsOfFormula = formulaRelatedCalculationData.SelectMany(x => x.IngredientIds).Distinct().ToList();
            }

            if (!ingredientIdsOfFormula.Any())
            {
                continue;
            }

            // ??= builds the lookups once, for the first formula that reaches this point. In the
            // preloaded case they are already set and the request is never awaited. The inner
            // ToDictionary throws if one site has two overlays for the same pricelist.
            siteOverlaysBySiteAndPriceListId ??= (await formulaGetPricelistOverlaysData.Value).IngredientPricelistSiteOverlays
                .GroupBy(x => x.SiteId)
                .ToDictionary(x => x.Key, x => x.ToDictionary(y => y.IngredientPricelistId));
            customerOverlaysByCustomerAndPriceListId ??= (await formulaGetPricelistOverlaysData.Value).IngredientPricelistCustomerOverlays
                .GroupBy(x => x.CustomerId)
                .ToDictionary(x => x.Key, x => x.ToDictionary(y => y.IngredientPricelistId));

            // Any formula that gets here had calculation data in the second pass, so both
            // by-formula dictionaries have its key.
            ingredientPriceCalculator.UpdateIngredientPrices(useFixedCosts, 
                priceListsByFormulaThenSite[formulaTypedId], siteOverlaysBySiteAndPriceListId, hierarchyHelper,
                priceListsByFormulaThenCustomer[formulaTypedId], customerOverlaysByCustomerAndPriceListId, formula.RemovedPrices);

            var results = calculationResultsByFormula[formulaTypedId];
            // Keyed by ingredient id. The lookup inside the join throws KeyNotFoundException for
            // an id that the cache did not return.
            var ingredientsDic = ingredients.ToDictionary(x => x.Id);

            foreach (var result in results)
            {
                var ingredientIds = result.IngredientIds;

                if (ingredientIds.Any())
                {
                    // The factor is the pricelist's conversion of the value 1 from the base unit
                    // system. It stays 1 when the result has no pricelist.
                    var factor = result.PriceList != null
                        ? priceConverter.ConvertValueFromBaseToUnitSystem(1, result.PriceList) : 1;

                    // Left join: each ingredient id is paired with each of its price values, and
                    // DefaultIfEmpty gives a single null pairing when it has none. For example,
                    // ingredient 7 with two values yields two PriceData, and ingredient 9 with
                    // none yields one PriceData with a null value.
                    var pricesToAdd = ingredientIds
                        .GroupJoin(result.PriceList?.IngredientPriceValues ?? new IngredientPriceValueCollection(),
                            ingredientId => ingredientId,
                            ingredientPriceValue => ingredientPriceValue.IngredientId,
                            (ingredientId, leftJoined) => new
                            {
                                IngredientId = ingredientId,
                                Values = leftJoined
                            })
                        .SelectMany(x => x.Values.DefaultIfEmpty(), (x, value) =>
                        {
                            var ingredientId = x.IngredientId;
                            var ingredient = ingredientsDic[ingredientId];

                            var priceData =
                                new PriceData(formula, ingredient, result.PriceList, value, applicationSettings,
                                    factor) { SiteId = result.SiteId, CustomerId = result.CustomerId };

                            return priceData;
                        }).ToList();

                    // Changed prices are applied to the new entries before they are matched
                    // against existing prices.
                    await ApplyPossibleChangedPrices(pricesToAdd, formula.Prices);

                    if (formula.Prices.Any())
                    {
                        foreach (var priceToAdd in pricesToAdd)
                        {
                            // An existing price matches on all five ids, and UpdatePrice then
                            // takes data from that match into the new entry.
                            var existentPrice = formula.Prices.FirstOrDefault(x =>
                                x.IngredientId == priceToAdd.IngredientId && x.SiteId == priceToAdd.SiteId &&
                                x.IngredientPricelistId == priceToAdd.IngredientPricelistId &&
                                x.IngredientPriceCustomerId == priceToAdd.IngredientPriceCustomerId &&
                                x.IngredientPriceSiteId == priceToAdd.IngredientPriceSiteId);

                            if (existentPrice != null)
                            {
                                priceToAdd.UpdatePrice(existentPrice);
                            }
                        }
                    }

                    // New entries are appended to the formula's prices whether or not they matched
                    // an existing one.
                    formula.Prices.AddRange(pricesToAdd);
                }
            }
        }
    }

    /// <summary>
    /// Formulas with no included subformulas need no main pricelist and return at once. Otherwise
    /// the work goes to FormulaPricelistOfMainHelper.
    /// </summary>
    public void SetIngredientPricelistForSubformulas(Formula formula)
    {
        if (!formula.IncludedSubFormulas.Any())
        {
            return;
        }

        var formulaPricelistOfMainHelper = new FormulaPricelistOfMainHelper(_businessServices, formula);
        formulaPricelistOfMainHelper.SetIngredientPricelistOfMain();
    }

    private async Task SetOverlayPricesFromIngredientOnIncludes(List<Formula> mainFormulas)
    {
        foreach (var formula in mainFormulas)
        {
            // Each main formula is passed as both the main and the current formula to the
            // two-argument overload.
            await SetOverlayPricesFromIngredientOnIncludes(formula, formula);
        }
    }
}
