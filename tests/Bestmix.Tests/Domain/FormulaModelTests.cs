using Bestmix.Domain.Dtos.Multiblend.Models;
using Xunit;

namespace Bestmix.Tests.Domain;

// A multiblend recipe is cloned for export and for each optimisation run; a product's price and
// its analysis/price options must survive the clone.
public class FormulaModelTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Clone_KeepsProductPriceAndUseOptions(bool onlyExportedCollections)
    {
        var model = new FormulaModel
        {
            Id = 12,
            TotalPriceOnProduct = 245.5,
            UseAnalysisOptionName = "Historical",
            UsePriceOptionName = "Historical"
        };

        var copy = FormulaModel.Clone(model, onlyExportedCollections);

        Assert.Equal(245.5, copy.TotalPriceOnProduct);
        Assert.Equal("Historical", copy.UseAnalysisOptionName);
        Assert.Equal("Historical", copy.UsePriceOptionName);
    }
}
