/*
 * A price helper is built on the FormulaOptimizeTests services with the list cache extended by
 * currency unit 99 of factor 2. CalculatePrices runs twice on a product priced in that currency.
 * The stored reference price is expected to stay 10 and its visual price to be 5.
 */
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// Prices of a product kept in another currency than the one the user works in.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductCurrencyPriceTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task RecalculatingPricesShowsTheReferencePriceOnceConverted()
    {
        // One euro, the working currency, is two dollars; the product's reference price is 10 dollars.
        const int Dollar = 99;
        var services = FormulaOptimizeTests.Services();
        // Keeps the units and unit systems of the test services and adds the dollar with factor 2.
        var lists = new FormulaOptimizeTests.Lists([.. services.ListObjectCache.Get<ListUnit>(), .. services.ListObjectCache.Get<ListUnitSystem>(),
            new ListUnit { Id = Dollar, Code = "USD", Factor = 2, DomainSubTypeName = BestmixUnitType.CurrencyUnit.Name }]);
        // New shared services are built so the extended lists take the list slot; context, domain
        // object cache and security manager come from the test services.
        var helper = new FormulaCalculatePricesHelper(new BestmixSharedBusinessServices(new SharedBusinessServices(new SharedFunctionExecutorFactory(), null,
            lists, services.Context, services.DomainObjectCache, services.SecurityManager, null)));
        var product = new Product { Id = 1, Code = "P", CustomerId = -1, SiteId = -1, CurrencyId = Dollar, Prices = [] };
        product.InitializeFormula();
        // A chained assignment sets both the total price and the total price on product to 10.
        product.ReferencePricesOnTop.ReferenceTotalPrice = product.ReferencePricesOnTop.ReferenceTotalPriceOnProduct = 10;

        // Run twice to show the conversion does not pile up across calls. Converting the already
        // shown value again would give 10 / 2 / 2 = 2.5.
        await helper.CalculatePrices(product);
        await helper.CalculatePrices(product);

        // The stored value stays in the product's currency.
        Assert.Equal(10, product.ReferencePricesOnTop.ReferenceTotalPriceOnProduct);
        // The shown value is 10 dollars / 2 = 5 in the working currency.
        Assert.Equal(5, product.ReferencePricesOnTop.ReferenceVisualTotalPriceOnProduct);
    }
}
