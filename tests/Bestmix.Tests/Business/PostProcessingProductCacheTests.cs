/*
 * Checks that a post-processing product cache, filled under a formula id, still returns a master's
 * active product when asked by master id.
 */
using Bestmix.Business.Helpers.Formulas.PostProcessing;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

[Collection("NorrorelCatalogues")]
public class PostProcessingProductCacheTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task TheActiveProductOfAMasterIsFoundByItsProductId()
    {
        // Product 12 of master 3 is made from formula 5: the product id differs from the formula id.
        var cache = new ProductPostProcessingProductCache((Norrorel.Framework.SharedFunctions.ISharedBusinessServices?)null);
        var product = new Product { Id = 12, ProductMasterId = 3, RecipeId = 5, ActiveVersion = true };
        // The key is formula id 5, not product id 12, so a match for master 3 cannot come from the
        // key.
        cache.AddOrUpdate(5, product);

        Assert.Same(product, await cache.GetActiveProductForMaster(3));
    }
}
