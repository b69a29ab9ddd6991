/*
 * Two products of master 3, which uses compendium rule 7, are validated with no further list, and
 * the test expects one row per product, each pairing that product with rule 7.
 */
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Blobs;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

[Collection("NorrorelCatalogues")]
public class ProductCompendiumRulesTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task TwoProductsOfOneMasterEachGetTheMastersRuleForThemselves()
    {
        // The master's rules are a blocking collection of compendium rule ids holding only 7.
        var master = new ProductMaster { Id = 3, UsedCompendiumRules = new BlockingEntityIdBlobCollection(BestmixDomainType.CompendiumRule.Name, [7]) };
        var products = new List<Product> { new() { Id = 21, ProductMasterId = 3 }, new() { Id = 22, ProductMasterId = 3 } };
        var helper = new ProductCompendiumRulesHelper(new BestmixSharedBusinessServices(FormulaOptimizeTests.Services()));

        var rows = await helper.ValidateCompendiumRules(products, [master], []);

        // Rows are expected in product order, 21 then 22, each with its own ProductId.
        Assert.Equal([(21, 7), (22, 7)], rows.Select(x => (x.ProductId!.Value, x.CompendiumRuleId)));
    }
}
