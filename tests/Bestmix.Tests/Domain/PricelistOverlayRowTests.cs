using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// The overlay price processing grid can show only the rows with values; a site overlay row whose
/// prices are fixed costs has values.
/// </summary>
public class PricelistOverlayRowTests
{
    [Fact]
    public void RowWithOnlyAFixedCostHasValues()
    {
        var row = new BatchProcessingIngredientPricelistPricesPerOverlayRow<ListSite>();
        var price = new IngredientPricelistPriceVisualValue();
        price.VisualValue.FixedCostValue = 12.5;
        row.VisualValues.Add(price);

        Assert.True(row.HasValues);
    }
}
