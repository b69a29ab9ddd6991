/*
 * Prices a historical product of customer 9 through
 * RecipeMultiblendCalculatePricesHelper.GetPriceDataForReport. It checks that the price lands in
 * the nested dictionary under site 6, price list 4 and the product's typed id. The product exists
 * only as a FormulaData with an empty composition, added to dimension 8's formulas. Its list
 * record carries an overlay price of 1.5 in currency 2 and the Historical use option.
 */
using System.Collections.Concurrent;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A historical product of a customer in a multiblend report, priced by RecipeMultiblendCalculatePricesHelper
/// (services of FormulaOptimizeTests: kg and euro, euro is currency 2).
/// </summary>
[Collection("NorrorelCatalogues")]
public class MultiblendHistoricalPriceTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>
    /// These ids only need to be distinct. They tie the list product, the shared state, the
    /// dimension data and the price list to one another.
    /// </summary>
    const int Euro = 2, Customer = 9, Site = 6, Pricelist = 4, Dimension = 8, ProductId = 41;

    [Fact]
    public async Task AnOverlayPriceIsTheProductCustomersPrice()
    {
        var services = new BestmixSharedBusinessServices(FormulaOptimizeTests.Services());
        var state = new RecipeMultiblendSharedState(6, new List<ListSite> { new() { Id = Site } }, new Dictionary<int, ListNutrient>());
        state.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount = false;
        var data = await state.Dimensions.GetDimensionData(Dimension);
        var listProduct = new ListProduct
        {
            Id = ProductId, Code = "P", SiteId = Site, CustomerId = Customer, CurrencyId = Euro, OverlayPrice = 1.5,
            UsePriceOptionName = BestmixProductMasterUseOption.Historical.Name,
        };
        // CompositionJson "[]" gives the product no ingredients. FormulaModel.Build pairs the row
        // model with the list product that holds the overlay price and the Historical option.
        var product = new FormulaData(FormulaModel.Build(new RecipeMultiblendProductDataRowModel { Id = ProductId, CompositionJson = "[]" }, listProduct), new RecipeMultiblend());
        data.Formulas.TryAdd(product.Model.TypedId, product);
        // Filled by the helper and keyed by site, then price list, then typed id; the assertions
        // index it in that order.
        var prices = new ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>();

        // Only the product's typed id is requested. Price list 4 is given with unit Euro, and the
        // remaining collections are empty.
        await new RecipeMultiblendCalculatePricesHelper(services, state, data, new RecipeMultiblend()).GetPriceDataForReport([product.Model.TypedId],
            new() { [Pricelist] = new IngredientPricelist { Id = Pricelist, UnitId = Euro } }, new(), new(), prices);

        // The price is the customer's (9), not one of the product's currency (2).
        var price = prices[Site][Pricelist][product.Model.TypedId];
        // The overlay price of 1.5 must come back unchanged, compared to six decimals.
        Assert.Equal(1.5, price.VisualPrice!.Value, 6);
        // The price is attributed to customer 9, the product's customer.
        Assert.Equal(Customer, price.IngredientPriceCustomerId);
    }
}
