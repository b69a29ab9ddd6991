using Bestmix.Domain.Dtos;
using Xunit;

namespace Bestmix.Tests.Domain;

// Recipe prices are kept one value per pricelist, keyed by the pricelist id.
public class RecipePriceCalculationValueTests
{
    [Fact]
    public void Clone_StaysOnItsPricelist()
    {
        var value = new RecipePriceCalculationValue { RecipePricelistId = 7, PricelistPrice = 310.25, EquationPrice = 298.0 };

        var copy = value.Clone();

        Assert.Equal(7, copy.RecipePricelistId);
        Assert.Equal(value.DomainKey, copy.DomainKey);
        Assert.Equal(310.25, copy.PricelistPrice);
    }
}
