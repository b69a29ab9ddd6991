/*
 * Builds the raw rows of a multiblend prices report, one row per selected ingredient price list
 * and main recipe formula, for each requested dimension. For each dimension,
 * CreatePriceRowsForDimension picks the participating main formulas and orders them by project
 * sequence. It then loads price lists and their site overlays into a per-dimension
 * RecipeMultiblendFormulaRelatedData, and fills a shared price cache through
 * RecipeMultiblendCalculatePricesHelper. Only after that does it compute recipe prices, and
 * optionally linked active product prices, from formula composition. Price list loading and
 * overlay loading must finish before GetPriceDataForReport runs, because it reads the dictionaries
 * they populate.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;

namespace Bestmix.Business.Helpers.Multiblend.PricesReport;

public class MultiblendPriceRowFactory
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly RecipeMultiblend _multiblend;
    private readonly RecipeMultiblendSharedState _multiblendSharedState;
    private readonly FormulaDataHelper _formulaDataHelper;
    private readonly RecipeMultiblendDimensionHelper _dimensionHelper;

    /// <summary>
    /// Both helpers are built once here and reused for every dimension processed by this factory
    /// instance.
    /// </summary>
    public MultiblendPriceRowFactory(RecipeMultiblend multiblend, RecipeMultiblendSharedState multiblendSharedState,
        IBestmixSharedBusinessServices businessServices)
    {
        _multiblend = multiblend;
        _multiblendSharedState = multiblendSharedState;
        _businessServices = businessServices;
        _formulaDataHelper = new FormulaDataHelper(_businessServices);
        _dimensionHelper = new RecipeMultiblendDimensionHelper(_multiblend);
    }

    /// <summary>
    /// Delegates all work to CreatePriceRowsForDimension and returns its rows in a new list, so the
    /// caller owns the returned list.
    /// </summary>
    public async Task<List<MultiblendPricesRawDataSheetFactory.Row>> CreatePriceRows(IReadOnlyCollection<int>? selectedRecipes,
        IReadOnlyCollection<int> selectedPriceListIds, IReadOnlyCollection<int> dimensionIds, int forecastListId,
        bool calculateActiveProductPrices, int dataLanguageId, bool useRecipeVersions, bool notOptimized = false)
    {
        var result = new List<MultiblendPricesRawDataSheetFactory.Row>();
        var rows = await CreatePriceRowsForDimension(selectedRecipes, selectedPriceListIds, dimensionIds,
            forecastListId, calculateActiveProductPrices, dataLanguageId, useRecipeVersions, notOptimized);
        result.AddRange(rows);

        return result;
    }

    /// <summary>
    /// Rows come out grouped by dimension, in dimensionIds order; an empty dimensionIds yields an
    /// empty list.
    /// </summary>
    private async Task<List<MultiblendPricesRawDataSheetFactory.Row>> CreatePriceRowsForDimension(
        IReadOnlyCollection<int>? selectedRecipeIds, IReadOnlyCollection<int> selectedPriceListIds,
        IReadOnlyCollection<int> dimensionIds, int forecastListId, bool calculateActiveProductPrices,
        int dataLanguageId, bool useRecipeVersions, bool notOptimized = false)
    {
        // Without the UseProducts feature the flag is forced off, so linked products are never
        // looked up and ActiveProductPrice stays unset on every row.
        if(_businessServices.Context.Permissions.HasFeature(BestmixFeature.UseProducts) == false)
        {
            calculateActiveProductPrices = false;
        }

        var priceRows = new List<MultiblendPricesRawDataSheetFactory.Row>();

        foreach(var dimensionId in dimensionIds)
        {
            // The mapped id is used only to read the project formula order; data and main formulas
            // are fetched with the unmapped dimensionId.
            var mappedDimensionId = _dimensionHelper.GetMappedDimensionId(dimensionId);

            var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(dimensionId).ConfigureAwait(false);
            // Id 0 has no dimension list object, so DimensionCode and DimensionDescription end up
            // null on those rows.
            var dimension = dimensionId != 0 ? _businessServices.ListObjectCache.Get<ListDimension>(dimensionId) : null;

            var multiblendForecastHelper = new MultiblendForecastHelper(_multiblend, dimensionData.ForecastList);
            var mainRecipeIdsThatParticipate =
                multiblendForecastHelper.GetMainRecipeIdsForPricesReport(dimensionId, notOptimized);
            // A null selection means all participating main recipes; otherwise the selection is
            // intersected with them, e.g. selected {1,2,5} with participating {1,2,3} gives {1,2},
            // and an empty selection gives no rows.
            var selectedRecipeIdsDistinct = (selectedRecipeIds?.Where(x => mainRecipeIdsThatParticipate.Contains(x))
                ?? mainRecipeIdsThatParticipate).ToHashSet();
            var mainSelectedFormulas =
                _multiblendSharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(_multiblend, dimensionId,
                    selectedRecipeIdsDistinct);
            
            // Maps each project formula id to its position so the report lists recipes in the
            // project's order.
            var projectFormulasSequence = _dimensionHelper.GetProjectFormulas(mappedDimensionId).Select((x,index) => (Id: x.Id, Position: index)).ToDictionary(x => x.Id, x => x.Position);
            
            mainSelectedFormulas = mainSelectedFormulas.OrderBy(formulaData => projectFormulasSequence.GetValueForKey(formulaData.Id)).ToList();

            _businessServices.ListObjectCache.Get<ListIngredientPricelist>(selectedPriceListIds);
            ForecastList forecastList;

            // A non-positive id means no forecast, so an empty ForecastList is used; a lookup that
            // finds nothing leaves forecastList null, which the null-conditional read below also
            // treats as no forecast.
            if(forecastListId > 0)
            {
                var forecastLists = await _businessServices.ExecuteFunction<List<ForecastList>>(
                    ApiFunction.GetForecastListsByIds, new FunctionArgument().WithIntList(new[] { forecastListId }));
                forecastList = forecastLists.SingleOrDefault();
            }
            else
            {
                forecastList = new ForecastList();
            }

            var ingredientPriceLists = _businessServices.ListObjectCache.Get<ListIngredientPricelist>(selectedPriceListIds);

            var unitConverterConsumption = await UnitConverterFactory.BuildUnitConsumptionConverter(_businessServices).ConfigureAwait(false);
            var unitConverterPrice = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices).ConfigureAwait(false);
            var calcPriceHelper = new CostsHelper(_businessServices, unitConverterPrice);

            // Created fresh per dimension, so price lists and site overlays are reloaded for each
            // dimension instead of being shared across them.
            var recipeMultiblendFormulaRelatedData = new RecipeMultiblendFormulaRelatedData(dimensionData.SiteHierarchyHelper);

            // These two loads must complete before GetPriceDataForReport, which reads
            // IngredientPricelistById and IngredientPricelistSiteOverlayBySiteId from this object.
            await GetIngredientPriceList(selectedPriceListIds.ToList(),
                    _multiblend.CustomerId, recipeMultiblendFormulaRelatedData)
                .ConfigureAwait(false);
            await GetIngredientPricelistSiteOverlay(selectedPriceListIds.ToList(), dimensionData,
                    recipeMultiblendFormulaRelatedData)
                .ConfigureAwait(false);

            var recipeMultiblendCalculatePricesHelper = new RecipeMultiblendCalculatePricesHelper(_businessServices,
                _multiblendSharedState, dimensionData, _multiblend);

            // Filled by GetPriceDataForReport and then read by every
            // CalculatePricesFromFormulaComposition call below, so prices are fetched once per
            // dimension rather than once per row.
            var priceCacheBySiteAndPriceListId =
                new ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>();

            var linkedProductsByRecipeId = new Dictionary<int, FormulaData>();
            // Only formulas with a linked active product that is itself a valid main formula get
            // an entry; others later get a null ActiveProductPrice.
            if(calculateActiveProductPrices)
            {
                foreach(var formulaData in mainSelectedFormulas)
                {
                    if(_multiblendSharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(formulaData.Id,
                           dimensionId, out var activeProduct) && activeProduct.IsValidMainFormula)
                    {
                        linkedProductsByRecipeId.Add(formulaData.Id, activeProduct);
                    }
                }
            }

            var selectedMaterialIdsDistinct = new HashSet<NorrorelTypedId>();

            var recipeMultiblendDataHelper = new RecipeMultiblendDataHelper(_businessServices, _multiblendSharedState, dimensionId, dimensionData, _multiblend);

            // Materials come from the second element returned by EnsureMaterialTrees, plus the
            // linked active products themselves, so their prices land in the cache too. When the
            // caller gave a selection, the raw selection is passed here rather than the filtered
            // set.
            selectedMaterialIdsDistinct = recipeMultiblendDataHelper.EnsureMaterialTrees(selectedRecipeIds?.ToList() ?? selectedRecipeIdsDistinct.ToList()).Item2
                .Concat(linkedProductsByRecipeId.Values.Select(x => x.GetTypedId()))
                .ToHashSet();

            // The customer overlay is taken for the shared state's customer id, while
            // GetIngredientPriceList above requested overlays for the multiblend's CustomerId.
            await recipeMultiblendCalculatePricesHelper.GetPriceDataForReport(selectedMaterialIdsDistinct,
                recipeMultiblendFormulaRelatedData.IngredientPricelistById,
                recipeMultiblendFormulaRelatedData.IngredientPricelistCustomerOverlayByCustomerId.GetValueForKey(
                    _multiblendSharedState.GlobalFormulaRelatedData.CustomerId),
                recipeMultiblendFormulaRelatedData.IngredientPricelistSiteOverlayBySiteId,
                priceCacheBySiteAndPriceListId);
            
            var multiPriceRows = new List<MultiblendPricesRawDataSheetFactory.Row>();

            // The base-unit value of one price unit, passed to every price calculation in this
            // dimension; the null-forgiving operator assumes the converter always returns a value.
            double oneUnitConvertedPrices = unitConverterPrice.ConvertValueFromUnitSystemToBase(1)!.Value;
            // Price lists form the outer loop, so rows are grouped by price list and ordered by
            // project sequence inside each group; 2 price lists and 3 formulas give 6 rows.
            foreach(var ip in ingredientPriceLists)
            {
                foreach(var formula in mainSelectedFormulas)
                {
                    // Forecasts are looked up under the "Recipe" key by formula id; a missing
                    // forecast stays null for the Forecast column but is passed as 0 to the price
                    // calculations.
                    var forecast = forecastList?.ForecastValues.Find("Recipe", formula.Id)?.Value;
                    var forecastBase = forecast ?? (double?) null;

                    var price = RecipeMultiblendDataHelper.CalculatePricesFromFormulaComposition(oneUnitConvertedPrices,
                        forecastBase.GetValueOrDefault(), true, formula, dimensionData.Formulas, priceCacheBySiteAndPriceListId, ip.Id,
                        calcPriceHelper);

                    double? activeProductPrice = null;

                    // The active product is priced with the same forecast, price list and cache as
                    // its recipe, so the two columns are comparable.
                    if(calculateActiveProductPrices && linkedProductsByRecipeId.TryGetValue(formula.Id, out var activeProduct))
                    {
                        var activeProductCost =
                            RecipeMultiblendDataHelper.CalculatePricesFromFormulaComposition(oneUnitConvertedPrices, forecastBase.GetValueOrDefault(),
                                    true, activeProduct, dimensionData.Formulas, priceCacheBySiteAndPriceListId, ip.Id,
                                    calcPriceHelper);

                        activeProductPrice = activeProductCost;
                    }

                    var recipeListFormula = formula.Model.ListFormula;
                    var listIngredientPricelist = ip;

                    var row = new MultiblendPricesRawDataSheetFactory.Row
                    {
                        PricelistCode = listIngredientPricelist.Code,
                        PricelistDescription = listIngredientPricelist.Description.GetText(dataLanguageId),
                        PricelistExtendedDescription = listIngredientPricelist.ExtendedDescription.GetText(dataLanguageId),
                        PricelistCustomerDescription = GetDescription(listIngredientPricelist.Customer, dataLanguageId),
                        RecipeCode = recipeListFormula.Code,
                        RecipeDescription = recipeListFormula.Description.GetText(dataLanguageId),
                        RecipeExtendedDescription = recipeListFormula.ExtendedDescription.GetText(dataLanguageId),
                        RecipeCustomerDescription = GetDescription(recipeListFormula.Customer, dataLanguageId),
                        RecipeSiteDescription = recipeListFormula.Site.Description.GetText(dataLanguageId),
                        RecipeVersion = recipeListFormula.DisplayVersion,
                        RecipePrice = price,
                    };

                    // Version information is filled only when recipe versions are in use;
                    // otherwise the property keeps its default.
                    if(useRecipeVersions)
                    {
                        row.RecipeVersionInformation = recipeListFormula.VersionInformation?.GetText(dataLanguageId);
                    }

                    if(calculateActiveProductPrices)
                    {
                        row.ActiveProductPrice = activeProductPrice;
                    }

                    row.ArticleCode = recipeListFormula.Article?.Code;
                    row.ArticleDescription = recipeListFormula.Article?.Description.GetText(dataLanguageId);
                    // Forecasts are held in base units and converted to the consumption unit
                    // system only for display.
                    row.Forecast = unitConverterConsumption.ConvertValueFromBaseToUnitSystem(forecastBase);
                    row.DimensionCode = dimension?.Code;
                    row.DimensionDescription = dimension?.Description.GetText(dataLanguageId);

                    multiPriceRows.Add(row);
                }
            }

            // Rows of this dimension are appended after those of earlier dimensions.
            priceRows.AddRange(multiPriceRows);
        }

        return priceRows;
    }

    /// <summary>
    /// Loads the selected price lists with the given customer overlay through an API function and
    /// adds each returned price list to the shared related data in parallel. With no ids no call is
    /// made, and the related data is left as it was.
    /// </summary>
    private async Task GetIngredientPriceList(List<int> ingredientPricelistIds, int customerOverlayId, RecipeMultiblendFormulaRelatedData recipeMultiblendFormulaRelatedData)
    {
        if(ingredientPricelistIds.Any())
        {
            var recipeMultiblendGetIngredientPricelistsForOptimizeArg =
                new RecipeMultiblendGetIngredientPricelistForOptimizeArg(ingredientPricelistIds, customerOverlayId);

            var functionResponse = await _businessServices
                .ExecuteFunction(ApiFunction.RecipeMultiblendGetIngredientPricelistForOptimize, _multiblend,
                    recipeMultiblendGetIngredientPricelistsForOptimizeArg).ConfigureAwait(false);

            // A failed function response aborts the whole report with the response's failure
            // reason.
            if(!functionResponse.Success)
            {
                throw new NorrorelException(NorrorelExceptionCode.Enums, functionResponse.ReasonFailure);
            }

            var recipeMultiblendGetIngredientPricelistsForOptimizeResult =
                functionResponse.Result.Json!.FromJson<RecipeMultiblendGetIngredientPricelistForOptimizeResult>();

            // Items are added concurrently, so ParallelAddIngredientPricelist writes into
            // recipeMultiblendFormulaRelatedData from several threads at once.
            Parallel.ForEach(recipeMultiblendGetIngredientPricelistsForOptimizeResult.IngredientPricelists,
                parallelOptions: new ParallelOptions(),
                x => RecipeMultiblendDataHelper.ParallelAddIngredientPricelist(x, recipeMultiblendFormulaRelatedData));
        }
    }

    /// <summary>
    /// Loads site overlays of the selected price lists for every site relevant to this dimension's
    /// formulas and adds them to the shared related data in parallel.
    /// </summary>
    private async Task GetIngredientPricelistSiteOverlay(List<int> ingredientPricelistIds,
        RecipeMultiblendDimensionData dimensionData,
        RecipeMultiblendFormulaRelatedData recipeMultiblendFormulaRelatedData)
    {
        // The distinct site of each formula is expanded through GetParentsWithoutBase and
        // deduplicated again, so a parent shared by several sites is requested once.
        var siteIds = dimensionData.Formulas.Values.Select(x => x.SiteId).Distinct().ToList()
            .SelectMany(x => dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(x, true)).Distinct().ToList();

        // The API is called only when there is at least one price list and at least one site;
        // otherwise no overlays are added.
        if(ingredientPricelistIds.Any() && siteIds.Any())
        {
            var recipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeArg =
                new RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeArg(ingredientPricelistIds, siteIds);

            var functionResponse = await _businessServices.ExecuteFunction(
                ApiFunction.RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimize, _multiblend,
                recipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeArg).ConfigureAwait(false);

            if(!functionResponse.Success)
            {
                throw new NorrorelException(NorrorelExceptionCode.Enums, functionResponse.ReasonFailure);
            }

            var recipeMultiblendGetIngredientPricelistSiteOverlaysForOptimizeResult = functionResponse.Result.Json!
                .FromJson<RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeResult>();
            Parallel.ForEach(recipeMultiblendGetIngredientPricelistSiteOverlaysForOptimizeResult
                    .IngredientPricelistSiteOverlays, parallelOptions: new ParallelOptions(),
                x => RecipeMultiblendDataHelper.ParallelAddIngredientPricelistSiteOverlay(x,
                    recipeMultiblendFormulaRelatedData));
        }
    }

    /// <summary>
    /// Returns null when the item is null or has a non-positive id, which covers price lists or
    /// recipes without a customer; otherwise returns the localized description or the
    /// no-description fallback.
    /// </summary>
    private static string? GetDescription<T>(T hasDescription, int dataLanguageId)
        where T : IHasDescription, IHasId
    {
        if(hasDescription is not { Id: > 0 })
        {
            return null;
        }

        return hasDescription.Description.GetText(dataLanguageId).DescriptionOrNoDescription();
    }
}
